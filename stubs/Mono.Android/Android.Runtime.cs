// Stand-in for Android.Runtime and Android.OS of Mono.Android: JNI handle types (no JVM here, so
// handles are plain numbers), build information, bundles, the external storage folders, a
// vibrator that is not there, count-down timers, and the main thread: a queue run on one dedicated thread, as
// Android's main looper is.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	/// <summary>No JVM runs here: class and field lookups find nothing and set nothing.</summary>
	public static class JNIEnv
	{
		public static IntPtr FindClass(Type type) => IntPtr.Zero;
		public static IntPtr GetFieldID(IntPtr jclass, string name, string sig) => IntPtr.Zero;
		public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr val) { }
	}

	public static class ResourceIdManager
	{
		/// <summary>Resource ids are compiled into the designer classes; nothing to update.</summary>
		public static void UpdateIdValues() { }
	}
}

namespace Android.OS
{
	public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

	public static class Build
	{
		/// <summary>This machine: its host name stands for the model; the maker is unknown, as Android reports it then.</summary>
		public static string Manufacturer => "unknown";
		public static string Model => System.Environment.MachineName;

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
			public static string Release => "13";
		}
	}

	/// <summary>No vibration motor here: vibrating does nothing, as on a device without one.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds) { }
	}

	public class BaseBundle : Java.Lang.Object
	{
		protected readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public string GetString(string key) => _values.TryGetValue(key, out var v) ? v?.ToString() : null;
		public int GetInt(string key) => _values.TryGetValue(key, out var v) && v is int i ? i : 0;
		public int Size() => _values.Count;
		internal void Put(string key, object value) => _values[key] = value;
		internal object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
	}

	public class Bundle : BaseBundle
	{
		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);
	}

	public static class Environment
	{
		public static string DirectoryDownloads => "Download";
		public static string DirectoryPictures => "Pictures";

		/// <summary>The shared storage root: ANDROID_EXTERNAL_STORAGE, else a folder in the temp folder.</summary>
		public static Java.IO.File ExternalStorageDirectory =>
			new Java.IO.File(System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE")
				?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-storage"));

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			var dir = new Java.IO.File(ExternalStorageDirectory, type);
			dir.Mkdirs();
			return dir;
		}
	}

	/// <summary>The main thread's message queue, run on one dedicated thread.</summary>
	public sealed class Looper
	{
		static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"));
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		readonly Thread _thread;

		Looper(string name)
		{
			_thread = new Thread(Loop) { Name = name, IsBackground = true };
			_thread.Start();
		}

		public static Looper MainLooper => s_main.Value;
		public static Looper MyLooper() => s_main.IsValueCreated && Thread.CurrentThread == s_main.Value._thread ? s_main.Value : null;
		public Thread Thread => _thread;
		public bool IsCurrentThread => Thread.CurrentThread == _thread;

		internal void Enqueue(Action action) => _queue.Add(action);

		void Loop()
		{
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				try { action(); }
				catch (Exception ex) { Console.Error.WriteLine("FATAL EXCEPTION: main\n" + ex); }
			}
		}
	}

	/// <summary>Counts down on the main thread: OnTick each interval, OnFinish when the time is up; Cancel or a new Start drops the running count.</summary>
	public abstract class CountDownTimer : Java.Lang.Object
	{
		readonly long _millis, _interval;
		int _run;
		protected CountDownTimer(long millisInFuture, long countDownInterval) { _millis = millisInFuture; _interval = countDownInterval; }
		public abstract void OnTick(long millisUntilFinished);
		public abstract void OnFinish();
		public void Cancel() => _run++;

		public CountDownTimer Start()
		{
			int run = ++_run;
			var handler = new Handler(Looper.MainLooper);
			for (long gone = 0; gone < _millis; gone += Math.Max(_interval, 1))
			{
				long left = _millis - gone;
				handler.PostDelayed(() => { if (run == _run) OnTick(left); }, gone);
			}
			handler.PostDelayed(() => { if (run == _run) OnFinish(); }, _millis);
			return this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper _looper;
		public Handler(Looper looper) { _looper = looper; }
		public Looper Looper => _looper;
		public bool Post(Action action) { _looper.Enqueue(action); return true; }

		public bool PostDelayed(Action action, long delayMillis)
		{
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => _looper.Enqueue(action));
			return true;
		}
	}
}
