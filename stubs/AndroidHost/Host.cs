// Stand-in for Android starting the app: as the launcher does, it starts the app's main activity
// (MainActivity, whose OnCreate and OnResume the Android stand-in runs on its main thread), then
// keeps the app running until standard input closes. Tests start the app the same way (Start).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MineVik.MineVik;
using MineVik.MineVik.Droid;

namespace AndroidHost
{
	public static class Host
	{
		static readonly object s_lock = new object();
		static App s_app;

		static void Main()
		{
			Start();
			Console.In.ReadToEnd();
		}

		/// <summary>
		/// Starts the app once in this process and returns it after MainActivity's OnCreate and
		/// OnResume have run; later calls return the same app.
		/// </summary>
		public static App Start()
		{
			lock (s_lock)
			{
				if (s_app == null)
				{
					Application.Context.StartActivity(new Intent(Application.Context, typeof(MainActivity)));
					s_app = OnMainThread(() => (App)Xamarin.Forms.Application.Current);
				}
				return s_app;
			}
		}

		/// <summary>Runs after what the main thread has queued so far, and returns its result.</summary>
		public static T OnMainThread<T>(Func<T> func)
		{
			var done = new TaskCompletionSource<T>();
			new Handler(Looper.MainLooper).Post(() =>
			{
				try { done.SetResult(func()); }
				catch (Exception ex) { done.SetException(ex); }
			});
			return done.Task.GetAwaiter().GetResult();
		}
	}
}
