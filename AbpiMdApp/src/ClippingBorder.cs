/*
 * Clips an element named through ElementToClip to a rounded rectangle the size of this border; the
 * element need not be the border's child. Each render recomputes the radius from the top-left
 * corner radius and the left border thickness, then assigns the reused geometry to the element.
 * Reassigning ElementToClip gives the earlier element back its own clip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbpiMdApp
{
    /// <summary>
    /// ClippingBorder that can clip other FrameworkElement
    /// </summary>
    public class ClippingBorder : Border
    {
        private readonly RectangleGeometry _clipRect = new RectangleGeometry();
        /// <summary>
        /// Local Clip value of the current ElementToClip, saved before this border overwrites it.
        /// </summary>
        private object _oldClip;

        #region Data

        public static readonly DependencyProperty ElementToClipProperty =
                DependencyProperty.Register("ElementToClip", typeof(UIElement), typeof(ClippingBorder));

        #endregion Data

        #region Overrides

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }
        #endregion Overrides

        #region Properties

        public UIElement ElementToClip
        {
            get => (UIElement)GetValue(ElementToClipProperty);
            // The clip is saved and restored only through this setter. A value stored directly
            // with SetValue on ElementToClipProperty skips both steps.
            set
            {
                if (ElementToClip != value)
                {
                    if (ElementToClip != null)
                    {
                        ElementToClip.SetValue(ClipProperty, _oldClip);
                    }

                    if (value != null)
                    {
                        // Save old Child's clip value.
                        _oldClip = value.ReadLocalValue(ClipProperty);
                    }
                    else
                    {
                        _oldClip = null;
                    }

                    SetValue(ElementToClipProperty, value);
                }
            }
        }

        #endregion Properties

        #region Protected Methods

        protected virtual void OnApplyChildClip()
        {
            UIElement uiElement = ElementToClip;

            if (uiElement != null)
            {
                // Half the left thickness is subtracted so the curve follows the middle of the
                // stroke. For example, CornerRadius 10 with thickness 4 gives a radius of 8, while
                // thickness 30 gives -5, which is clamped to 0.
                _clipRect.RadiusY
                      = _clipRect.RadiusX
                      = System.Math.Max(0.0, CornerRadius.TopLeft - (BorderThickness.Left * 0.5)); // 0.5 so the clipping edge goes from the middle
                _clipRect.Rect = new Rect(RenderSize);
                uiElement.Clip = _clipRect;
            }
        }
        #endregion Protected Methods
    }
}
