/*
 * Draws an EllipseView as an anti-aliased oval filled with its Color, which fits the view's
 * drawing rectangle. The oval is redrawn whenever Color changes.
 */
using Android.Content;
using Android.Graphics;
using MineVik.MobileShared.Views;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class EllipseViewRenderer : VisualElementRenderer<EllipseView>
    {
        public EllipseViewRenderer()
        {
            // View groups skip OnDraw by default, so without this call the oval would never be
            // painted.
            SetWillNotDraw(false);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == EllipseView.ColorProperty.PropertyName)
            {
                // Invalidate schedules a new OnDraw, which reads the updated Color.
                this.Invalidate();
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            var view = Element;

            var rect = new Rect();
            // GetDrawingRect accounts for scrolling, and the oval is stretched to fill this
            // rectangle, so a non-square view gives an ellipse.
            this.GetDrawingRect(rect);

            var paint = new Paint { Color = view.Color.ToAndroid(), AntiAlias = true };
            canvas.DrawOval(new RectF(rect), paint);
        }
    }
}
