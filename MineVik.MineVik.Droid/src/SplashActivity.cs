using Android.App;
using Android.Content;
using Android.OS;

using Xamarin.Forms;

namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// The launcher activity, also started by a tapped push notification: it starts MainActivity
    /// (a single task, so a running one comes back) and hands the running app the notification's
    /// "DeepLinkParams" through the "DeepLink" message MainActivity passes to App.HandleUrl.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(new Intent(this, typeof(MainActivity)));

            string deep_link = Intent?.GetStringExtra("DeepLinkParams");
            if (!string.IsNullOrEmpty(deep_link))
            {
                MessagingCenter.Send(string.Empty, "DeepLink", deep_link);
            }

            Finish();
        }
    }
}
