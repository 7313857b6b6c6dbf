// Stand-in for the Android side of the Forms plugins the app head starts: CarouselView,
// ImageCircle and NControl renderer registration (Init), Plugin.CurrentActivity (which activity is
// current), Plugin.Permissions' result hand-over and the Android part of Xamarin.Essentials
// (Platform, which its netstandard build lacks). The plugins' Forms views are plain Forms views
// here (stubs/FormsPlugins), drawn by no renderer, so Init has nothing to register.
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace CarouselView.FormsPlugin.Droid
{
	public class CarouselViewRenderer
	{
		public static void Init() { }
	}
}

namespace ImageCircle.Forms.Plugin.Droid
{
	public class ImageCircleRenderer
	{
		public static void Init() { }
	}
}

namespace NControl.Controls.Droid
{
	public static class NControls
	{
		public static void Init() { }
	}
}

namespace Plugin.CurrentActivity
{
	public class CrossCurrentActivity
	{
		public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
		public Activity Activity { get; set; }
		public void Init(Activity activity, Bundle bundle) => Activity = activity;
	}
}

namespace Plugin.Permissions
{
	/// <summary>Keeps the answers Android gave to permission requests.</summary>
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
		readonly Dictionary<string, Android.Content.PM.Permission> _results = new Dictionary<string, Android.Content.PM.Permission>();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			lock (_results)
				for (int i = 0; i < permissions.Length && i < grantResults.Length; i++) _results[permissions[i]] = grantResults[i];
		}
	}
}

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static Activity CurrentActivity { get; private set; }

		public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) =>
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
	}
}
