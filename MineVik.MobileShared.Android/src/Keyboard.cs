/*
 * Hides the soft keyboard by setting the soft input mode of the current Forms activity's window to
 * always hidden.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;


using MineVik.MobileShared.Interfaces;
using Android.Views.InputMethods;
using Application = Android.App.Application;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.Keyboard))]
namespace MineVik.MobileShared.Android
{
    public class Keyboard : IKeyboard
    {
        /// <summary>
        /// Forms.Context must be a FormsAppCompatActivity, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void HideKeyboard()
        {
            ((FormsAppCompatActivity)Xamarin.Forms.Forms.Context).Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }
    }
}
