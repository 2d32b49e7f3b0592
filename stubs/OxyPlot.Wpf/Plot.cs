// Stand-in for OxyPlot.Wpf (not served): the Plot control of the main window. It derives from
// PlotView (the program casts one to the other) and saves the model as a PNG picture. OxyPlot.Core's
// own exporters write only SVG and PDF, and the documents need a picture, so the model is drawn with
// the same render context into a WPF RenderTargetBitmap.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class Plot : PlotView
    {
        public void SaveBitmap(string fileName, int width, int height, OxyColor background)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B)), null, new Rect(0, 0, width, height));
                RenderModel(drawingContext, width, height);
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
