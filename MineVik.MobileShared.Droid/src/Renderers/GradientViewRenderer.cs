/*
 * Paints a two-colour linear gradient behind the children of a shared GradientView. The element is
 * cached when first attached. On every draw pass, a shader spanning the view's height, or its
 * width when Horizontal is set, fills the canvas before the children are drawn on top.
 */
using Android.Content;
using Android.Graphics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using c = MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class GradientViewRenderer : VisualElementRenderer<ContentView>
    {
        c.GradientView gradient_view;

        protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);
            // Skips replacement and detach, so only the first attachment sets the cached element.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                // 'as' returns null instead of throwing when the element is some other
                // ContentView.
                this.gradient_view = e.NewElement as c.GradientView;
            }
            catch (Exception)
            {
            }
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            if(!this.gradient_view.Horizontal)
            {
                // Vertical case: the gradient runs from the top edge (start colour) to the bottom
                // edge at Height (end colour).
                LinearGradient linear_gradient = new LinearGradient(0, 0, 0, Height, this.gradient_view.StartColor.ToAndroid(), this.gradient_view.EndColor.ToAndroid(), Shader.TileMode.Mirror);
                Paint paint = new Paint() { Dither = true };
                paint.SetShader(linear_gradient);
                // The gradient fills the whole canvas first, and base.DispatchDraw then draws the
                // children over it.
                canvas.DrawPaint(paint);
                base.DispatchDraw(canvas);
            }
            else
            {
                // Horizontal case: the gradient runs from the left edge to the right edge at
                // Width.
                LinearGradient linear_gradient = new LinearGradient(0, 0, Width, 0, this.gradient_view.StartColor.ToAndroid(), this.gradient_view.EndColor.ToAndroid(), Shader.TileMode.Mirror);
                Paint paint = new Paint() { Dither = true };
                paint.SetShader(linear_gradient);
                canvas.DrawPaint(paint);
                base.DispatchDraw(canvas);
            }
        }
    }
}
