using Android.Content.Res;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;
using Java.Interop;

namespace MineVik.MobileShared.Droid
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

        public static void NotifyOrientationChange(Configuration newConfig)
        {
            var message = new DeviceOrientationChangeMessage()
            {
                Orientation = FetchOrientation(),
            };

            MessagingCenter.Send<DeviceOrientationChangeMessage>(message, DeviceOrientationChangeMessage.MessageId);
        }

        private static DeviceOrientations FetchOrientation()
        {
            var window_manager = Android.App.Application.Context.GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var rotation = window_manager.DefaultDisplay.Rotation;
            if (rotation == Android.Views.SurfaceOrientation.Rotation0)
            {
                return DeviceOrientations.Portrait;
            }
            else if (rotation == Android.Views.SurfaceOrientation.Rotation180)
            {
                return DeviceOrientations.InvertPortrait;
            }
            else if (rotation == Android.Views.SurfaceOrientation.Rotation270)
            {
                return DeviceOrientations.InvertLandscape;
            }
            else if (rotation == Android.Views.SurfaceOrientation.Rotation90)
            {
                return DeviceOrientations.Landscape;
            }

            return DeviceOrientations.Portrait;
        }

        public DeviceOrientations GetOrientation()
        {
            return FetchOrientation();
        }

        public void SetOrientation(DeviceOrientations orientation)
        {
            var activity = Forms.Context as Android.App.Activity;
            if (orientation == DeviceOrientations.Landscape)
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
            }
            else if (orientation == DeviceOrientations.Portrait)
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }
            else if (orientation == DeviceOrientations.InvertLandscape)
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.ReverseLandscape;
            }
            else if (orientation == DeviceOrientations.InvertPortrait)
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.ReversePortrait;
            }
            else if (orientation == DeviceOrientations.Undefined)
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
            }
        }
    }
}
