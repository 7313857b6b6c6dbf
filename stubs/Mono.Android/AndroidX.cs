// Stand-in for the AndroidX libraries (Core, AppCompat, WebKit, RecyclerView) and the old
// Android.Support.V4 library: notifications go to the notification manager, file providers give
// content URIs the content resolver maps back to their files, the switch and drawables hold
// their state. This machine has no fingerprint sensor: an authentication ends with the
// hardware-unavailable error, as Android ends it then.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public const int PriorityDefault = 0;

		public class Builder : Java.Lang.Object
		{
			readonly Notification _notification = new Notification();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

			public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
			public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
			public Builder SetContentText(string text) { _notification.Text = text; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
			public Builder SetDeleteIntent(PendingIntent intent) { _notification.DeleteIntent = intent; return this; }
			public Builder SetNumber(int number) { _notification.Number = number; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
			/// <summary>
			/// The priority, progress, icon, sound and alert-once settings are ignored and kept
			/// nowhere, unlike Android.
			/// </summary>
			public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
			public Builder SetPriority(int priority) => this;
			public Builder SetProgress(int max, int progress, bool indeterminate) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetSound(Android.Net.Uri sound) => this;
			/// <summary>
			/// Each call to Build returns the same Notification object, so setters called
			/// afterwards change notifications that were already built. AndroidX builds a new
			/// object each time.
			/// </summary>
			public Notification Build() => _notification;
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly NotificationManager _manager;
		NotificationManagerCompat(NotificationManager manager) { _manager = manager; }

		public static NotificationManagerCompat From(Context context) =>
			new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

		public bool AreNotificationsEnabled() => _manager.AreNotificationsEnabled();
		public void Notify(int notificationId, Notification notification) => _manager.Notify(notificationId, notification);
		public void Cancel(int id) => _manager.Cancel(id);
	}
}

namespace AndroidX.Core.OS
{
	public class CancellationSignal : Java.Lang.Object
	{
		/// <summary>No sensor listens here, so there is nothing to stop.</summary>
		public void Cancel() { }
	}
}

namespace AndroidX.Core.Hardware.Fingerprint
{
	public class FingerprintManagerCompat : Java.Lang.Object
	{
		const int FingerprintErrorHwUnavailable = 1;

		public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

		public bool IsHardwareDetected => false;
		public bool HasEnrolledFingerprints => false;

		public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Android.OS.Handler handler) =>
			(handler ?? new Android.OS.Handler(Android.OS.Looper.MainLooper)).Post(() =>
				callback.OnAuthenticationError(FingerprintErrorHwUnavailable, new Java.Lang.String("Fingerprint hardware not available.")));

		public class CryptoObject : Java.Lang.Object { }

		public class AuthenticationResult : Java.Lang.Object { }

		public abstract class AuthenticationCallback : Java.Lang.Object
		{
			public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString) { }
			public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
		}
	}
}

namespace AndroidX.Core.Content
{
	public class FileProvider : Java.Lang.Object
	{
		internal const string RootPath = "/root";

		/// <summary>content://AUTHORITY/root/ABSOLUTE-PATH, which ContentResolver opens as the file.</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + RootPath + string.Join("/", file.AbsolutePath.Split('/').Select(Uri.EscapeDataString)));
	}
}

namespace AndroidX.Core.Graphics.Drawable
{
	public static class DrawableCompat
	{
		public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;

		public static void SetTintList(Android.Graphics.Drawables.Drawable drawable, Android.Content.Res.ColorStateList tint)
		{
			if (drawable != null) drawable.TintList = tint;
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class SwitchCompat : Android.Widget.CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
		public Android.Graphics.Drawables.Drawable ThumbDrawable { get; } = new Android.Graphics.Drawables.Drawable();
		public Android.Graphics.Drawables.Drawable TrackDrawable { get; } = new Android.Graphics.Drawables.Drawable();
	}
}

namespace AndroidX.WebKit
{
	/// <summary>Serves app files to a web view under https://appassets.androidplatform.net/PATH/...</summary>
	public class WebViewAssetLoader : Java.Lang.Object
	{
		readonly System.Collections.Generic.List<(string Path, IPathHandler Handler)> _handlers;
		WebViewAssetLoader(System.Collections.Generic.List<(string, IPathHandler)> handlers) { _handlers = handlers; }

		/// <summary>
		/// Only the path prefix is checked, and the first matching handler wins. The host and
		/// scheme are never checked, whereas AndroidX matches the scheme and the asset domain
		/// before it looks at the path.
		/// </summary>
		public Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Net.Uri url)
		{
			string path = url?.Path ?? string.Empty;
			foreach (var (prefix, handler) in _handlers)
				if (path.StartsWith(prefix)) return handler.Handle(path.Substring(prefix.Length));
			return null;
		}

		public interface IPathHandler { Android.Webkit.WebResourceResponse Handle(string path); }

		static Android.Webkit.WebResourceResponse FileResponse(string file) =>
			System.IO.File.Exists(file)
				? new Android.Webkit.WebResourceResponse(Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(file)), null, System.IO.File.OpenRead(file))
				: null;

		public class AssetsPathHandler : Java.Lang.Object, IPathHandler
		{
			public AssetsPathHandler(Context context) { }
			public Android.Webkit.WebResourceResponse Handle(string path) => FileResponse(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", path));
		}

		public class InternalStoragePathHandler : Java.Lang.Object, IPathHandler
		{
			readonly Java.IO.File _directory;
			public InternalStoragePathHandler(Context context, Java.IO.File directory) { _directory = directory; }
			public Android.Webkit.WebResourceResponse Handle(string path) => FileResponse(System.IO.Path.Combine(_directory.Path, path));
		}

		public class Builder : Java.Lang.Object
		{
			readonly System.Collections.Generic.List<(string, IPathHandler)> _handlers = new System.Collections.Generic.List<(string, IPathHandler)>();
			public Builder AddPathHandler(string path, IPathHandler handler) { _handlers.Add((path, handler)); return this; }
			public WebViewAssetLoader Build() => new WebViewAssetLoader(_handlers);
		}
	}
}

namespace Android.Support.V4.Content
{
	public class FileProvider : AndroidX.Core.Content.FileProvider
	{
		public static new Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			AndroidX.Core.Content.FileProvider.GetUriForFile(context, authority, file);
	}

	public abstract class WakefulBroadcastReceiver : BroadcastReceiver { }
}
