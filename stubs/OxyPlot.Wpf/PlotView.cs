// Stand-in for OxyPlot.Wpf (not served): a WPF control that shows an OxyPlot.Core PlotModel.
// It is the model's IPlotView, so PlotModel.InvalidatePlot redraws it, and it draws the model
// through DrawingContextRenderContext.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        // A model shows in one view at a time, so the old one is let go before the new one is attached.
        private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            ((IPlotModel)oldModel)?.AttachPlotView(null);
            ((IPlotModel)newModel)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        /// <summary>
        /// May be called from any thread (the model is fed from the device); the redraw runs on the
        /// control's dispatcher.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
                return;
            }
            PlotModel model = Model;
            if (model != null)
            {
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(updateData);
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            RenderModel(drawingContext, ActualWidth, ActualHeight);
        }

        protected void RenderModel(DrawingContext drawingContext, double width, double height)
        {
            PlotModel model = Model;
            if (model == null || width <= 0 || height <= 0)
                return;
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Render(new DrawingContextRenderContext(drawingContext), new OxyRect(0, 0, width, height));
            }
        }

        PlotModel IPlotView.ActualModel => Model;

        Model IView.ActualModel => Model;

        IController IView.ActualController => null;

        OxyRect IView.ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        // The program uses no tracker, zoom, cursor or clipboard interaction.
        void IPlotView.HideTracker() { }

        void IView.HideZoomRectangle() { }

        void IPlotView.SetClipboardText(string text) { }

        void IView.SetCursorType(CursorType cursorType) { }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }

        void IView.ShowZoomRectangle(OxyRect rectangle) { }
    }
}
