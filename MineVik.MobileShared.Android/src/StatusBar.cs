/*
 * Changes the status bar of the current Forms activity, colouring it or hiding and showing it
 * through the window's Fullscreen flag. HideStatusBar saves the window flags it replaces and
 * ShowStatusBar restores them, so the two work as a pair.
 */
using System;
using Android.OS;
using Android.Views;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.StatusBar))]
namespace MineVik.MobileShared.Android
{
    public class StatusBar : IStatusBar
    {
        private WindowManagerFlags _originalFlags;
        /// <summary>
        /// Set by the first hide that changes anything and never cleared, so every later show
        /// restores those same flags.
        /// </summary>
        private bool _hasOriginalFlags;
        public void SetStatusColor(Color color)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) // 21
            {
                FormsAppCompatActivity activity = Xamarin.Forms.Forms.Context as FormsAppCompatActivity;
                activity.RunOnUiThread(() =>
                {
                    // SetStatusBarColor has no visible effect while the bar is translucent or the
                    // window does not draw system bar backgrounds, so both flags are set first;
                    // the block runs on the UI thread because window changes must happen there.
                    activity.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    activity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    activity.Window.SetStatusBarColor(color.ToAndroid());
                });
            }
        }

        public void HideStatusBar()
        {
            FormsAppCompatActivity activity = Xamarin.Forms.Forms.Context as FormsAppCompatActivity;

            var attrs = activity.Window.Attributes;

            // Saves only when the window is not already fullscreen, so a second hide does not
            // overwrite the saved flags with fullscreen ones.
            if ((attrs.Flags & WindowManagerFlags.Fullscreen) != WindowManagerFlags.Fullscreen)
            {
                _originalFlags = attrs.Flags;
                _hasOriginalFlags = true;

                attrs.Flags |= WindowManagerFlags.Fullscreen;
                // Assigning Attributes back applies the changed flags to the window.
                activity.Window.Attributes = attrs;
            }
        }

        public void ShowStatusBar()
        {
            FormsAppCompatActivity activity = Xamarin.Forms.Forms.Context as FormsAppCompatActivity;

            var attrs = activity.Window.Attributes;

            // With saved flags the whole earlier set is restored; otherwise only Fullscreen is
            // cleared.
            if (_hasOriginalFlags)
                attrs.Flags = _originalFlags;
            else
                attrs.Flags &= ~WindowManagerFlags.Fullscreen;
            activity.Window.Attributes = attrs;
        }
    }
}
