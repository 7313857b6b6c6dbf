/*
 * Registered for PortraitContentPage, it holds the hosting activity in portrait while the page's
 * window is visible. When the window becomes Gone, the request is reset to Unspecified so the
 * system picks the orientation again; Invisible leaves it unchanged.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.PortraitContentPage), typeof(MineVik.MineVik.Droid.Renderers.PortraitContentPageRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
    public class PortraitContentPageRenderer : PageRenderer
    {
        public PortraitContentPageRenderer(Context context) : base(context)
        { }

        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            Activity activity = (Activity)Context;

            if (visibility == ViewStates.Gone)
            {
                // Resetting on Gone keeps the portrait lock from carrying over to pages shown
                // after this one.
                activity.RequestedOrientation = ScreenOrientation.Unspecified;
            }
            else if (visibility == ViewStates.Visible)
            {
                activity.RequestedOrientation = ScreenOrientation.Portrait;
            }
        }
    }
}
