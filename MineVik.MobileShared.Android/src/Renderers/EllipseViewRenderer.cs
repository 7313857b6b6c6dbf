/*
 * Draws EllipseView as an antialiased oval filling the view's drawing rectangle, and redraws
 * whenever the view's Color property changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;

[assembly: ExportRenderer(typeof(EllipseView), typeof(EllipseViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class EllipseViewRenderer : VisualElementRenderer<EllipseView>
    {
        public EllipseViewRenderer()
        {
            // Views that draw nothing themselves skip OnDraw by default, so this flag is needed
            // for the oval to appear.
            SetWillNotDraw(false);
        }
        
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == EllipseView.ColorProperty.PropertyName)
            {
                // Only a color change triggers a redraw; size changes rely on the normal layout
                // pass.
                Invalidate();
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            var ellipseView = Element;
            var rect = new Rect();
            // The drawing rectangle covers the view's bounds offset by its scroll position, so the
            // oval spans the whole view.
            GetDrawingRect(rect);

            var paint = new Paint
            {
                Color = ellipseView.Color.ToAndroid(),
                AntiAlias = true
            };

            canvas.DrawOval(new RectF(rect), paint);
        }
    }
}
