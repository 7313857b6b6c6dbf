/*
 * Reports and sets the Android screen orientation for shared Xamarin.Forms code, and is registered
 * with the dependency service so shared code can resolve IDeviceOrientation. Reading maps the
 * default display's rotation to a DeviceOrientations value. Setting maps that enum onto the
 * current activity's requested screen orientation. NotifyOrientationChange is static, so platform
 * code can call it on a configuration change; it reads the orientation again and broadcasts it
 * through MessagingCenter under DeviceOrientationChangeMessage.MessageId.
 */
using Android.Content.Res;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;
using Java.Interop;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.DeviceOrientation))]
namespace MineVik.MobileShared.Android
{
    /// <summary>
    /// 监视系统设备方向变化
    /// </summary>
    public class DeviceOrientation : IDeviceOrientation
    {
        public DeviceOrientation()
        {
        }

        public static void Init()
        {
        }

        /// <summary>
        /// The newConfig argument is not read; the orientation comes from the display's current
        /// rotation instead.
        /// </summary>
        public static void NotifyOrientationChange(Configuration newConfig)
        {
            var message = new DeviceOrientationChangeMessage()
            {
                Orientation = FetchOrientation(),
            };

            MessagingCenter.Send<DeviceOrientationChangeMessage>(message, DeviceOrientationChangeMessage.MessageId);
        }

        /// <summary>
        /// Maps the display rotation to the enum: 0 gives Portrait, 180 gives UpsideDownPortrait,
        /// 270 gives RightLandscape and 90 gives LeftLandscape.
        /// </summary>
        private static DeviceOrientations FetchOrientation()
        {
            var window_manager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<global::Android.Views.IWindowManager>();
            var rotation = window_manager.DefaultDisplay.Rotation;
            if (rotation == global::Android.Views.SurfaceOrientation.Rotation0)
            {
                return DeviceOrientations.Portrait;
            }
            else if (rotation == global::Android.Views.SurfaceOrientation.Rotation180)
            {
                return DeviceOrientations.UpsideDownPortrait;
            }
            else if (rotation == global::Android.Views.SurfaceOrientation.Rotation270)
            {
                return DeviceOrientations.RightLandscape;
            }
            else if (rotation == global::Android.Views.SurfaceOrientation.Rotation90)
            {
                return DeviceOrientations.LeftLandscape;
            }

            // Any rotation outside the four checked values falls back to Portrait.
            return DeviceOrientations.Portrait;
        }

        /// <summary>
        /// Instance wrapper, so dependency-service callers get the same static rotation lookup that
        /// change messages use.
        /// </summary>
        public DeviceOrientations GetOrientation()
        {
            return FetchOrientation();
        }

        /// <summary>
        /// LeftLandscape maps to Landscape and RightLandscape to ReverseLandscape. Undefined
        /// releases the request with Unspecified, and any other enum value leaves the current
        /// request unchanged.
        /// </summary>
        public void SetOrientation(DeviceOrientations orientation)
        {
            var activity = Forms.Context as global::Android.App.Activity;
            if (orientation == DeviceOrientations.LeftLandscape)
            {
                activity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
            }
            else if (orientation == DeviceOrientations.Portrait)
            {
                activity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
            else if (orientation == DeviceOrientations.RightLandscape)
            {
                activity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.ReverseLandscape;
            }
            else if (orientation == DeviceOrientations.UpsideDownPortrait)
            {
                activity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.ReversePortrait;
            }
            else if (orientation == DeviceOrientations.Undefined)
            {
                activity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Unspecified;
            }
        }
    }
}
