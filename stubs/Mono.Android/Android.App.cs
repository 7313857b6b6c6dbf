// Stand-in for Android.App of Mono.Android: the application context, activities with their
// lifecycle run on the main thread (an explicit intent creates the activity and runs OnCreate and
// OnResume, but a single-task activity that runs already only comes back; the camera app answers an
// image capture with a picture from a folder, the file chooser (Android.Picker.cs) a request for
// content; other intents have no app to answer them here, so a request for a result comes back
// canceled), broadcasts to the app's own
// receivers, windows, dialogs and notifications kept in memory. Each started activity, intent and
// notification prints one line so a run can be followed. As on Android, activities start and
// results arrive later, through the main thread's queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Application : ContextWrapper
	{
		static readonly Lazy<Application> s_context = new Lazy<Application>(() => new Application());
		public static Context Context => s_context.Value;
		public override Context ApplicationContext => this;
	}

	public class Service : ContextWrapper { }

	public class Activity : ContextThemeWrapper
	{
		Activity _caller;
		int _requestCode = -1;
		Result _resultCode = Result.Canceled;
		Intent _resultData;
		Android.Views.View _contentView;

		/// <summary>The first activity started: the app's launcher activity.</summary>
		internal static Type MainActivityType { get; private set; }
		static readonly Dictionary<Type, Activity> s_singleTasks = new Dictionary<Type, Activity>();

		public Intent Intent { get; set; }
		public Application Application => (Application)Application.Context;
		public Window Window { get; } = new Window();
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public LayoutInflater LayoutInflater => (LayoutInflater)GetSystemService(LayoutInflaterService);
		public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
		public bool IsFinishing { get; private set; }

		internal static void Start(Context from, Intent intent, int requestCode)
		{
			var caller = from as Activity;
			var main = new Handler(Looper.MainLooper);
			// Android requires FLAG_ACTIVITY_NEW_TASK to start an activity from a context that is
			// not an activity and may otherwise throw; this stub checks no intent flags.
			if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
			{
				main.Post(() =>
				{
					var launch = (ActivityAttribute)Attribute.GetCustomAttribute(intent.ComponentType, typeof(ActivityAttribute));
					// Here a running single-task activity gets nothing, while Android brings it
					// forward and passes the new intent to OnNewIntent.
					if (s_singleTasks.TryGetValue(intent.ComponentType, out var running) && !running.IsFinishing) return;
					var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
					if (launch?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask) s_singleTasks[intent.ComponentType] = activity;
					if (MainActivityType == null) MainActivityType = intent.ComponentType;
					activity.Intent = intent;
					activity._caller = caller;
					activity._requestCode = requestCode;
					Console.WriteLine("ACTIVITY " + intent.ComponentType.Name);
					// OnCreate always gets a null bundle and OnStart is not run; Android calls
					// onStart between onCreate and onResume and pauses the activity that was in
					// front, which this stub leaves running.
					activity.OnCreate(null);
					activity.OnResume();
				});
				return;
			}
			Console.WriteLine("INTENT " + intent);
			// Android throws ActivityNotFoundException when no app can handle an intent; here an
			// unanswered intent is only printed, or comes back Canceled for a result request.
			if (requestCode >= 0 && caller != null)
			{
				Intent picked = Picker.Answer(intent);
				Result result = picked != null || intent.Action == Android.Provider.MediaStore.ActionImageCapture && TakePicture(intent) ? Result.Ok : Result.Canceled;
				main.Post(() => caller.OnActivityResult(requestCode, result, picked));
			}
		}

		/// <summary>
		/// The camera app: the picture taken is the oldest one in the camera's folder (see
		/// ZXing.Mobile.MobileBarcodeScanner.CameraDir), moved to the file the intent asks for
		/// (MediaStore.ExtraOutput); with none there the user has cancelled.
		/// </summary>
		static bool TakePicture(Intent intent)
		{
			string output = ContentResolver.FilePath(intent.GetExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri);
			string dir = ZXing.Mobile.MobileBarcodeScanner.CameraDir;
			string picture = output == null || !Directory.Exists(dir) ? null : Directory.GetFiles(dir).OrderBy(File.GetLastWriteTimeUtc).FirstOrDefault();
			if (picture == null) return false;
			File.Move(picture, output, true);
			return true;
		}

		internal static void RunOnMain(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread) action();
			else new Handler(Looper.MainLooper).Post(action);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		public virtual void OnBackPressed() => Finish();

		public void RunOnUiThread(Action action) => RunOnMain(action);
		public void StartActivityForResult(Intent intent, int requestCode) => Start(this, intent, requestCode);
		public override void StartActivity(Intent intent) => Start(this, intent, -1);

		public void SetResult(Result resultCode, Intent data = null) { _resultCode = resultCode; _resultData = data; }

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			new Handler(Looper.MainLooper).Post(() =>
			{
				// No OnStop is run here, which Android calls between onPause and onDestroy.
				OnPause();
				OnDestroy();
				if (_caller != null && _requestCode >= 0) _caller.OnActivityResult(_requestCode, _resultCode, _resultData);
			});
		}

		public ISharedPreferences GetPreferences(FileCreationMode mode) => GetSharedPreferences(GetType().Name, mode);

		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		/// <summary>
		/// Empty here; on Android a long press on the view then opens the activity's context menu.
		/// </summary>
		public void RegisterForContextMenu(Android.Views.View view) { }

		public void SetContentView(int layoutResID) => _contentView = LayoutInflater.Inflate(layoutResID, null);
		public void SetContentView(Android.Views.View view) => _contentView = view;

		public Android.Views.View FindViewById(int id) => _contentView?.FindViewById(id);
		public T FindViewById<T>(int id) where T : Android.Views.View => FindViewById(id) as T;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
	}

	public class Dialog : Java.Lang.Object
	{
		public Dialog(Context context) { Context = context; }
		public Context Context { get; }
		public bool IsShowing { get; private set; }
		public string Title { get; private set; }
		public event EventHandler CancelEvent;

		public void SetTitle(string title) => Title = title;
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void Show() => IsShowing = true;
		public void Hide() => IsShowing = false;
		public void Dismiss() => IsShowing = false;
		public void Cancel() { IsShowing = false; CancelEvent?.Invoke(this, EventArgs.Empty); }
	}

	public class AlertDialog : Dialog
	{
		public AlertDialog(Context context) : base(context) { }
		public string Message { get; private set; }
		public void SetMessage(string message) => Message = message;
	}

	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public bool Indeterminate { get; set; }
		public int Max { get; set; } = 100;
		public int Progress { get; set; }
		public bool Cancelable { get; private set; } = true;
		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetProgressStyle(ProgressDialogStyle style) { }
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; set; }
	}

	public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

	public class Notification : Java.Lang.Object
	{
		internal string ChannelId, Title, Text;
		internal bool Ongoing, AutoCancel;
		public PendingIntent ContentIntent;
		internal PendingIntent DeleteIntent;
		internal int Number;
	}

	/// <summary>Keeps the channels and the notifications shown.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
		internal readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

		public IList<NotificationChannel> NotificationChannels { get { lock (_channels) return new List<NotificationChannel>(_channels.Values); } }
		/// <summary>
		/// Always true here; Android gives false when the user has turned off the app's
		/// notifications.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
		public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }
		public void DeleteNotificationChannel(string channelId) { lock (_channels) _channels.Remove(channelId); }

		public void Notify(int id, Notification notification)
		{
			// Stored even when its channel was never created; Android 8 and later does not show
			// such a notification.
			lock (Active) Active[id] = notification;
			Console.WriteLine($"NOTIFICATION \"{notification.Title}\" \"{notification.Text}\"");
		}

		public void Cancel(int id) { lock (Active) Active.Remove(id); }

		public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
		{
			lock (Active) return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Active, n => new Android.Service.Notification.StatusBarNotification(n.Key, n.Value)));
		}
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

	public class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Context context, Intent intent) { Context = context; Intent = intent; }
		internal Context Context { get; }
		internal Intent Intent { get; }

		/// <summary>
		/// requestCode and flags are ignored and each call makes a new PendingIntent, so OneShot,
		/// UpdateCurrent and CancelCurrent have no effect here, unlike on Android.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

		/// <summary>What tapping the notification does: starts the intent, or has the receiver it names hear it.</summary>
		public void Send()
		{
			if (Intent.ComponentType != null && typeof(BroadcastReceiver).IsAssignableFrom(Intent.ComponentType))
				Activity.RunOnMain(() => ((BroadcastReceiver)Activator.CreateInstance(Intent.ComponentType)).OnReceive(Context, Intent));
			else
				Activity.Start(Context, Intent, -1);
		}
	}
}

namespace Android.Service.Notification
{
	public class StatusBarNotification : Java.Lang.Object
	{
		internal StatusBarNotification(int id, Android.App.Notification notification) { Id = id; Notification = notification; }
		public int Id { get; }
		public Android.App.Notification Notification { get; }
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : ContextWrapper { }
}
