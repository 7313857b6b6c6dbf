/*
 * Lets shared code lock the current activity to landscape or portrait, or release the lock,
 * through the Forms dependency service.
 */
using Android.App;
using Android.Content.PM;
using MineVik.MineVik.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.OrientationHandler))]
namespace MineVik.MineVik.Droid
{
    public class OrientationHandler : IOrientationHandler
    {
        /// <summary>
        /// Each call applies to whichever activity Forms.Context currently refers to.
        /// </summary>
        public void SetLandscape()
        {
            (Forms.Context as Activity).RequestedOrientation = ScreenOrientation.Landscape;
        }

        /// <summary>
        /// Unspecified hands orientation back to the system, undoing either lock.
        /// </summary>
        public void SetNeutral()
        {
            (Forms.Context as Activity).RequestedOrientation = ScreenOrientation.Unspecified;
        }

        /// <summary>
        /// Forms.Context must be an Activity; otherwise the cast yields null and the assignment
        /// throws.
        /// </summary>
        public void SetPortrait()
        {
            (Forms.Context as Activity).RequestedOrientation = ScreenOrientation.Portrait;
        }
    }
}
