using System;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;

using MineVik.Data.Core.Ocean;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.DeviceHelper))]
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// What the app tells the server and the help page about this device: its name and id, the
    /// app's version from the package, and the Android version.
    /// </summary>
    public class DeviceHelper : IDeviceHelper
    {
        static Context Context => Application.Context;

        /// <summary>
        /// The name the user gave the device (its Bluetooth name), else the model.
        /// </summary>
        public string DeviceName()
        {
            return BluetoothAdapter.DefaultAdapter?.Name ?? Build.Model;
        }

        public string DeviceID()
        {
            return DeviceHelpers.GetDeviceID(Context);
        }

        public string ClientDescription()
        {
            return Build.Manufacturer + " " + Build.Model + ", " + SystemName() + " " + Version();
        }

        public string ClientPlatform()
        {
            return SystemName();
        }

        public string ClientVersion()
        {
            return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;
        }

        /// <summary>
        /// The Android version, for example "13".
        /// </summary>
        public string Version()
        {
            return Build.VERSION.Release;
        }

        public string VersionCode()
        {
            return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).LongVersionCode.ToString();
        }

        public string SystemName()
        {
            return "Android";
        }

        /// <summary>
        /// "13" gives 13.0, "8.1.0" gives 8.1.
        /// </summary>
        public OSVersion GetOSVersion()
        {
            string[] parts = Version().Split('.');
            int minor = 0;
            return new OSVersion { Major = int.Parse(parts[0]), Minor = parts.Length > 1 && int.TryParse(parts[1], out minor) ? minor : 0 };
        }

        public void Vibrate()
        {
            ((Vibrator)Context.GetSystemService(Context.VibratorService)).Vibrate(500);
        }

        public bool HasCameraSupport()
        {
            return Android.Hardware.Camera.NumberOfCameras > 0;
        }

        public bool IsCameraAuthorized()
        {
            return Context.CheckSelfPermission(Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// The Android app has no speech recognizer and no AR view, so both are unsupported.
        /// </summary>
        public bool HasVoiceCommandSupport()
        {
            return false;
        }

        public void StartVoiceCommand(OceanAsyncCallback<string> updateCallback, OceanAsyncCallback<string> finishedCallback)
        {
            throw new NotSupportedException();
        }

        public bool HasArSupport()
        {
            return false;
        }

        /// <summary>
        /// Applies to the activity on screen; window flags are set on the main thread.
        /// </summary>
        public void KeepScreenOn(bool enabled)
        {
            var activity = (Activity)Xamarin.Forms.Forms.Context;
            activity.RunOnUiThread(() =>
            {
                if (enabled)
                    activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                else
                    activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            });
        }
    }
}
