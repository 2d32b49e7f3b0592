// Stand-in for OxyPlot.Wpf (not served): OxyPlot.Core's render context drawing onto a WPF
// DrawingContext, used by PlotView on screen and by Plot.SaveBitmap.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class DrawingContextRenderContext : RenderContextBase
    {
        private readonly DrawingContext dc;
        private int clipCount;

        public DrawingContextRenderContext(DrawingContext drawingContext)
        {
            dc = drawingContext;
        }

        public override int ClipCount => clipCount;

        /// <summary>
        /// edgeRenderingMode is ignored here. OxyPlot.Wpf uses it to switch anti-aliasing.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            dc.DrawGeometry(null, GetPen(stroke, thickness, dashArray, lineJoin), GetGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            dc.DrawGeometry(GetBrush(fill), GetPen(stroke, thickness, dashArray, lineJoin), GetGeometry(points, true));
        }

        /// <summary>
        /// maxSize is ignored, so text is never clipped. OxyPlot.Wpf limits text to that size.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                return;
            FormattedText formatted = GetText(text, fontFamily, fontSize, fontWeight, GetBrush(fill));
            double x = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double y = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            dc.PushTransform(new RotateTransform(rotation, p.X, p.Y));
            dc.DrawText(formatted, new Point(p.X + x, p.Y + y));
            dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            FormattedText formatted = GetText(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            dc.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            clipCount++;
        }

        public override void PopClip()
        {
            dc.Pop();
            clipCount--;
        }

        private static FormattedText GetText(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            Typeface typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, fontWeight))), FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, 1.0);
        }

        private static Brush GetBrush(OxyColor color)
        {
            return color.IsVisible() ? new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B)) : null;
        }

        private static Pen GetPen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
                return null;
            Pen pen = new Pen(GetBrush(stroke), thickness) { LineJoin = (PenLineJoin)Enum.Parse(typeof(PenLineJoin), lineJoin.ToString()) };
            if (dashArray != null)
                pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            return pen;
        }

        private static StreamGeometry GetGeometry(IList<ScreenPoint> points, bool closed)
        {
            StreamGeometry geometry = new StreamGeometry();
            if (points.Count > 0)
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                    context.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, true);
                }
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
