#region Usings

using Android;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views.Accessibility;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using CarouselView.FormsPlugin.Droid;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared.Android;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;
using Java.IO;
using Newtonsoft.Json;
using NControl.Controls.Droid;
using Plugin.Permissions;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ZXing.Mobile;

using IMediaPicker = MineVik.MineVik.Interfaces.IMediaPicker;
using ThreadPool = System.Threading.ThreadPool;

#endregion Usings

namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// The main activity for MineVik on Android.
    /// </summary>
    [Activity(Label = "@string/app_name", LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Push notification id
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;

        private global::Android.Content.Intent intent;

        App app_instance;

        /// <summary>
        /// When the activity is created.  Intialize some of the operating system entities.
        /// </summary>
        /// <param name="bundle">The intialization bundle.</param>
        protected override void OnCreate(Bundle bundle)
        {
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    return true;
                }

                // The self-host names are accepted only for a chain the device trusts.
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    String issuer = "CN=OceanSelfHost-" + Program.GetOcean()?.Server?.CustomerID?.Replace("-", "") + "-CA";

                    if (cert.Issuer.Equals(issuer))
                    {
                        return true;
                    }

                    String certHost = String.Format("{0}-{1}", "MisarioMessagingServerSelfHost", global::MineVik.MessagingServer.Models.Settings.MessagingServerCertUri);

                    issuer = "CN=" + certHost + "-CA";

                    if (cert.Issuer.Equals(issuer))
                    {
                        return true;
                    }
                }

                return false;
            };

            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;

            base.OnCreate(bundle);

            // Initialize current activity
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

            CreateNotificationChannels();

            Forms.Init(this, bundle);
            CarouselViewRenderer.Init();
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            MobileSharedLibrary.Init();
            DeviceOrientation.Init();
            global::Xamarin.Essentials.Platform.Init(this, bundle);
            NControls.Init();
            MobileBarcodeScanner.Initialize(Application);
            ExceptionHandler.Logger = new AndroidLogger();
            ExceptionHandler.StackTrace = new AndroidStackTrace();

            app_instance = new App();
            LoadApplication(app_instance);

            var size = new Android.Graphics.Point();
            var metrics = new Android.Util.DisplayMetrics();

            WindowManager.DefaultDisplay.GetSize(size);
            WindowManager.DefaultDisplay.GetMetrics(metrics);

            app_instance.SetScreenPoints(size.X / this.Resources.DisplayMetrics.Density, size.Y / this.Resources.DisplayMetrics.Density);

            if (metrics.HeightPixels > metrics.WidthPixels)
            {
                app_instance.SetScreenPixelDimensions(metrics.WidthPixels, metrics.HeightPixels);
            }
            else
            {
                app_instance.SetScreenPixelDimensions(metrics.HeightPixels, metrics.WidthPixels);
            }

            Camera camera = (Camera)DependencyService.Get<ICamera>();

            camera.ShowCameraActivity += (s, args) =>
            {
                StartActivityForResult((Intent)args.Content, Camera.CAMERA_ACTIVITY_REQUEST_CODE);
            };

            MessagingCenter.Subscribe<string, string>
                (this, "DeepLink", delegate (string sender, string args) {
                    Android.Util.Log.Info("MainActivity", "MessageCenter: " + args);

                    if (app_instance != null)
                    {
                        app_instance.HandleUrl(args);
                    }
                });

            MessagingCenter.Subscribe<string, AndroidPNRegistration>
                (this, PushNotifications.MessageId, delegate (string sender, AndroidPNRegistration args) {
                    Android.Util.Log.Info("MainActivity", "Push Notification Registration: " + args.Token + "-" + args.DeviceId);

                    RegisteredForRemoteNotifications(args);
                });
        }

        public void RegisteredForRemoteNotifications(AndroidPNRegistration reg_info)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
            });
        }

        /// <summary>
        /// Creates the general notification channel, removing the old default one.
        /// On Android 8.0 and higher all notifications must be assigned to a channel.
        /// </summary>
        private void CreateNotificationChannels()
        {
            // Notification channels are new in API 26 (and not a part of the
            // support library). There is no need to create a notification
            // channel on older versions of Android.
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 26)
            {
                return;
            }

            var notification_manager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notification_manager.DeleteNotificationChannel("my_notification_channel");

            var general_channel = PushNotificationChannelsUtils.CreateGeneralChannel();

            notification_manager.CreateNotificationChannel(general_channel);
        }

        /// <summary>
        /// Provides access to what the client has given for permission.
        /// </summary>
        /// <param name="requestCode">Which kind of permission is being inquired about.</param>
        /// <param name="permissions">Which permissions.</param>
        /// <param name="grantResults">Will permissions be granted.</param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Determine the kind of activity result that has occurred
        /// </summary>
        /// <param name="requestCode">The request code that was originally used</param>
        /// <param name="resultCode">The result of the requested operation</param>
        /// <param name="data">The payload that was returned based on the type of request activity</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == MediaPicker.MEDIA_PICKER_ACTIVITY_REQUEST_CODE)
            {
                MediaPicker media_picker = (MediaPicker)DependencyService.Get<IMediaPicker>();
                media_picker.OnActivityResult(requestCode, resultCode, data);
            }
            else if (requestCode == Camera.CAMERA_ACTIVITY_REQUEST_CODE)
            {
                Camera camera = (Camera)DependencyService.Get<ICamera>();
                camera.OnActivityResult(requestCode, resultCode, data);
            }
            else if (requestCode == PicturePicker.PICTURE_PICKER_ACTIVITY_REQUEST_CODE)
            {
                PicturePicker picture_picker = (PicturePicker)DependencyService.Get<IPicturePicker>();
                picture_picker.OnActivityResult(requestCode, resultCode, data);
            }
            else if (requestCode == DocumentBrowser.DOCUMENT_BROWSER_ACTIVITY_REQUEST_CODE)
            {
                DocumentBrowser document_browser = (DocumentBrowser)DependencyService.Get<IDocumentBrowser>();
                document_browser.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Lets the Forms app know when a volume button is pressed.
        /// </summary>
        /// <param name="keyCode">The pressed key.</param>
        /// <param name="e">Event that had occurred.</param>
        /// <returns>True for the volume keys; otherwise the base handling result.</returns>
        public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (keyCode == Android.Views.Keycode.VolumeDown)
            {
                Xamarin.Forms.MessagingCenter.Send<string>(string.Empty, "OnVolumeDown");
                return true;
            }
            else if (keyCode == Android.Views.Keycode.VolumeUp)
            {
                Xamarin.Forms.MessagingCenter.Send<string>(string.Empty, "OnVolumeUp");
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                Xamarin.Forms.MessagingCenter.Send<string, string>(string.Empty, "OnResume", string.Empty);

                if (Program.GetDisableClipboard())
                {
                    ClipboardManager clipboard = (ClipboardManager)(Forms.Context.GetSystemService(Context.ClipboardService));
                    clipboard.ClearPrimaryClip();
                    if (clipboard.HasText)
                    {
                        clipboard.Text = "";
                    }
                }
            }
            catch
            {

            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();
                Xamarin.Forms.MessagingCenter.Send<string, string>(string.Empty, "OnPause", string.Empty);
            }
            catch
            {

            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Do not call base hember so it not save all activities as main activity in back stack
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            DeviceOrientation.NotifyOrientationChange(newConfig);
        }
    }
}
