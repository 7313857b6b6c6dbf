/*
 * Renders FingerprintAnimation as an Android image whose background is the fingerprint_anim frame
 * animation. While Animate is true the animation runs and the image itself is made fully
 * transparent, so only the background frames show. When Animate turns false, the image is made
 * opaque again and the animation stops. The native size is taken from WidthRequest and
 * HeightRequest once the element is attached.
 */
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.FingerprintAnimation), typeof(MineVik.MineVik.Droid.Renderers.FingerprintAnimationRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
    public class FingerprintAnimationRenderer : ImageRenderer
    {
        public FingerprintAnimationRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                Control.SetBackgroundResource(Resource.Drawable.fingerprint_anim);
                // The requests are cast to int as they are; the default of -1 becomes -1, which
                // Android reads as MATCH_PARENT.
                Control.LayoutParameters.Width = (int)e.NewElement.WidthRequest;
                Control.LayoutParameters.Height = (int)e.NewElement.HeightRequest;
                if (e.NewElement != null && (e.NewElement as FingerprintAnimation).Animate)
                {
                    (Control.Background as AnimationDrawable)?.Start();
                    Control.ImageAlpha = 0;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Animate changes are handled here; all other properties go to the base renderer
            // alone.
            if (e.PropertyName == nameof(FingerprintAnimation.Animate))
            {
                if ((sender as FingerprintAnimation).Animate)
                {
                    (Control.Background as AnimationDrawable)?.Start();
                    Control.ImageAlpha = 0;
                }
                else
                {
                    Control.ImageAlpha = 255;
                    (Control.Background as AnimationDrawable)?.Stop();
                }
            }
        }
    }
}
