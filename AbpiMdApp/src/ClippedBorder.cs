/*
 * Rounds the corners of a Border's child by giving the child a rectangular clip whose corner
 * radius follows the border's top-left CornerRadius. The clip is rebuilt on every render pass, so
 * it picks up size and radius changes. Replacing the Child gives the previous child back the clip
 * it had before it was placed here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbpiMdApp
{
    public class ClippedBorder : Border
    {
        #region Data

        private readonly RectangleGeometry _clipRect = new RectangleGeometry();
        /// <summary>
        /// Local Clip value the current child had when it was assigned. It is written back to that
        /// child when the child is replaced.
        /// </summary>
        private object _oldClip;

        #endregion Data

        #region Implementation

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (Child != value)
                {
                    if (Child != null)
                    {
                        Child.SetValue(ClipProperty, _oldClip);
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

                    base.Child = value;
                }
            }
        }
        #endregion Implementation

        #region Protected Methods

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        protected virtual void OnApplyChildClip()
        {
            if (Child != null)
            {
                // Only the top-left radius is used, and it is applied to all four corners.
                // Negative values are clamped to 0.
                _clipRect.RadiusY = _clipRect.RadiusX = System.Math.Max(0.0, CornerRadius.TopLeft);
                _clipRect.Rect = new Rect(RenderSize);
                Child.Clip = _clipRect;
            }
        }
        #endregion Protected Methods
    }
}
