// Stand-in for Android.Content (+ .PM, .Res), Android.Database, Android.Net, Android.Provider and
// Android.Preferences of Mono.Android: contexts with real folders, shared preferences kept in XML
// files as Android keeps them, intents, a content resolver over the media store folder and
// file-provider URIs, resources read from the apps' designer classes and embedded resource files,
// package versions read from the apps' embedded manifests. The device is a phone with no SIM card
// and no vibrator, and grants the app every permission (as stubs/FormsPlugins answers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.OS;
using File = Java.IO.File;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, Append = 32768 }

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1, NewDocument = 0x80000, ClearWhenTaskReset = 0x80000, NewTask = 0x10000000, ClearTop = 0x4000000
	}

	public class Context : Java.Lang.Object
	{
		public const string CameraService = "camera";
		public const string ClipboardService = "clipboard";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";
		public const string TelephonyService = "phone";
		public const string VibratorService = "vibrator";
		public const string WindowService = "window";

		static readonly Dictionary<string, object> s_services = new Dictionary<string, object>();

		/// <summary>The app's private folder: ANDROID_DATA_DIR, else a folder in the temp folder.</summary>
		internal static string DataDir
		{
			get
			{
				string dir = System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")
					?? Path.Combine(Path.GetTempPath(), "android-data", s_packageName);
				System.IO.Directory.CreateDirectory(dir);
				return dir;
			}
		}

		static readonly string s_packageName = System.Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME") ?? "com.minevik.droid";

		static File Folder(params string[] parts)
		{
			var dir = new File(Path.Combine(parts));
			dir.Mkdirs();
			return dir;
		}

		public virtual string PackageName => s_packageName;
		public virtual Context ApplicationContext => Android.App.Application.Context;
		public File FilesDir => Folder(DataDir, "files");
		public File CacheDir => Folder(DataDir, "cache");
		public File ExternalCacheDir => Folder(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "cache");
		public ContentResolver ContentResolver { get; } = new ContentResolver();
		public Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();
		public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (s_services)
			{
				// Services are cached in a static table, not per context, so the first context to
				// ask for the layout inflater is the one every later caller's inflater is bound
				// to. On Android, each activity gets its own inflater.
				if (!s_services.TryGetValue(name, out var service))
				{
					switch (name)
					{
						case NotificationService: service = new Android.App.NotificationManager(); break;
						case ClipboardService: service = new ClipboardManager(); break;
						case LayoutInflaterService: service = new Android.Views.LayoutInflater(this); break;
						case WindowService: service = new Android.Views.WindowManager(); break;
						case TelephonyService: service = new Android.Telephony.TelephonyManager(); break;
						case VibratorService: service = new Android.OS.Vibrator(); break;
						default: return null;
					}
					s_services[name] = service;
				}
				return (Java.Lang.Object)service;
			}
		}

		public virtual void StartActivity(Intent intent) => Android.App.Activity.Start(this, intent, -1);

		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

		/// <summary>
		/// The attribute ids are ignored and the array carries no theme values, so every GetColor
		/// gives its default. On Android, the context's theme supplies the colours.
		/// </summary>
		public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Android.Content.Res.TypedArray();

		/// <summary>
		/// Every permission comes back as granted. On Android, a runtime permission such as the
		/// camera stays denied until the user grants it.
		/// </summary>
		public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
	}

	public class ContextWrapper : Context { }

	public class ClipboardManager : Java.Lang.Object
	{
		public string Text { get; set; }
		public bool HasText => !string.IsNullOrEmpty(Text);
		public void ClearPrimaryClip() => Text = null;
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor
	{
		void Apply();
		bool Commit();
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
	}

	/// <summary>
	/// One preferences file, kept as Android keeps it (shared_prefs/NAME.xml, one typed element per
	/// key). Reading a key as another type than it was stored with throws, as on Android.
	/// </summary>
	sealed class SharedPreferences : ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> s_open = new Dictionary<string, SharedPreferences>();
		readonly string _path;
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		internal static SharedPreferences Open(string name)
		{
			string path = Path.Combine(Context.DataDir, "shared_prefs", name + ".xml");
			lock (s_open)
			{
				if (!s_open.TryGetValue(path, out var prefs)) s_open[path] = prefs = new SharedPreferences(path);
				return prefs;
			}
		}

		SharedPreferences(string path)
		{
			_path = path;
			if (!System.IO.File.Exists(path)) return;
			foreach (var e in XDocument.Load(path).Root.Elements())
			{
				string key = (string)e.Attribute("name"), value = (string)e.Attribute("value");
				switch (e.Name.LocalName)
				{
					case "string": _values[key] = e.Value; break;
					case "int": _values[key] = int.Parse(value); break;
					case "long": _values[key] = long.Parse(value); break;
					case "float": _values[key] = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
					case "boolean": _values[key] = bool.Parse(value); break;
				}
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (_values)
			{
				if (!_values.TryGetValue(key, out var value)) return defValue;
				if (value is T t) return t;
				throw new InvalidCastException($"{value.GetType().Name} cannot be cast to {typeof(T).Name}");
			}
		}

		public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
		public ISharedPreferencesEditor Edit() => new Editor(this);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public string GetString(string key, string defValue) => Get(key, defValue);

		bool Write(Dictionary<string, object> changes, HashSet<string> removed)
		{
			lock (_values)
			{
				foreach (var key in removed) _values.Remove(key);
				foreach (var pair in changes) _values[pair.Key] = pair.Value;
				var root = new XElement("map");
				foreach (var pair in _values)
				{
					switch (pair.Value)
					{
						case string s: root.Add(new XElement("string", new XAttribute("name", pair.Key), s)); break;
						case int i: root.Add(new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", i))); break;
						case long l: root.Add(new XElement("long", new XAttribute("name", pair.Key), new XAttribute("value", l))); break;
						case float f: root.Add(new XElement("float", new XAttribute("name", pair.Key), new XAttribute("value", f.ToString("R", System.Globalization.CultureInfo.InvariantCulture)))); break;
						case bool b: root.Add(new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false"))); break;
					}
				}
				System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_path));
				new XDocument(root).Save(_path);
				return true;
			}
		}

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs;
			readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
			readonly HashSet<string> _removed = new HashSet<string>();
			public Editor(SharedPreferences prefs) { _prefs = prefs; }

			/// <summary>
			/// A null string is stored as a null value here. Android treats PutString with null as
			/// a removal of the key.
			/// </summary>
			ISharedPreferencesEditor Put(string key, object value) { _removed.Remove(key); _changes[key] = value; return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) { _changes.Remove(key); _removed.Add(key); return this; }
			/// <summary>
			/// Always returns true, so a failed write surfaces as an exception rather than as the
			/// false that Android's commit returns.
			/// </summary>
			public bool Commit() => _prefs.Write(_changes, _removed);
			/// <summary>
			/// Writes the file before returning, as Commit does. Android's apply updates memory at
			/// once and writes to disk in the background.
			/// </summary>
			public void Apply() => _prefs.Write(_changes, _removed);
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string ExtraBcc = "android.intent.extra.BCC";
		public const string ExtraCc = "android.intent.extra.CC";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		readonly List<string> _categories = new List<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { ComponentType = type; }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Bundle Extras { get; } = new Bundle();
		public ClipData ClipData { get; set; }
		public IList<string> Categories => _categories;
		/// <summary>The activity class an explicit intent names.</summary>
		public Type ComponentType { get; }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { _categories.Add(category); return this; }

		public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, long value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.ICharSequence value) { Extras.Put(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { Extras.Put(name, value); return this; }
		public Intent PutParcelableArrayListExtra(string name, IList<Android.Net.Uri> value) { Extras.Put(name, value); return this; }

		public string GetStringExtra(string name) => Extras.GetString(name);
		public object GetExtra(string name) => Extras.Get(name);

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Extras.Put(ExtraIntent, target);
			chooser.Extras.Put(ExtraTitle, title);
			return chooser;
		}

		/// <summary>The action, data and type, then the stream sent and what a chooser offers.</summary>
		public override string ToString() =>
			ComponentType != null ? ComponentType.Name : string.Join(" ", new[] { Action, Data?.ToString(), Type, (Extras.Get(ExtraStream) as Android.Net.Uri)?.ToString(), Extras.Get(ExtraIntent)?.ToString() }.Where(x => !string.IsNullOrEmpty(x)));
	}

	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> _items = new List<Item>();
		public ClipData(Item item) { _items.Add(item); }
		public int ItemCount => _items.Count;
		public Item GetItemAt(int index) => _items[index];
		public void AddItem(Item item) => _items.Add(item);

		public class Item : Java.Lang.Object
		{
			public Item(Android.Net.Uri uri) { Uri = uri; }
			public Android.Net.Uri Uri { get; }
		}
	}

	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public void Put(string key, string value) => Values[key] = value;
		public void Put(string key, int value) => Values[key] = value;
		public void Put(string key, long value) => Values[key] = value;
	}

	/// <summary>
	/// Resolves file:// URIs, FileProvider content URIs and the media store's image rows (the
	/// files of the shared Pictures folder) to real files.
	/// </summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly string MediaImages = "content://media/external/images/media";

		static string PicturesDir => Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).Path;

		/// <summary>The file a URI names, or null.</summary>
		internal static string FilePath(Android.Net.Uri uri)
		{
			string text = uri?.ToString();
			if (string.IsNullOrEmpty(text)) return null;
			if (uri.Scheme == "file") return uri.Path;
			if (text.StartsWith(MediaImages + "/"))
			{
				string id = text.Substring(MediaImages.Length + 1);
				return System.IO.Directory.GetFiles(PicturesDir, id + "_*").FirstOrDefault() ?? Path.Combine(PicturesDir, id + "_IMG.jpg");
			}
			if (uri.Scheme == "content" && uri.Path != null && uri.Path.StartsWith(AndroidX.Core.Content.FileProvider.RootPath))
				return uri.Path.Substring(AndroidX.Core.Content.FileProvider.RootPath.Length);
			return null;
		}

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			string path = FilePath(uri);
			if (path == null || !System.IO.File.Exists(path)) throw new FileNotFoundException("No content provider: " + uri);
			return System.IO.File.OpenRead(path);
		}

		public Stream OpenOutputStream(Android.Net.Uri uri)
		{
			string path = FilePath(uri) ?? throw new FileNotFoundException("No content provider: " + uri);
			return System.IO.File.Create(path);
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			if (url?.ToString() != MediaImages) return null;
			long id = DateTime.UtcNow.Ticks;
			string title = values?.Values.TryGetValue(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Title, out var t) == true ? t.ToString() : "IMG";
			string ext = values?.Values.TryGetValue(Android.Provider.MediaStore.Images.Media.InterfaceConsts.MimeType, out var m) == true && m.ToString() == "image/png" ? ".png" : ".jpg";
			System.IO.File.WriteAllBytes(Path.Combine(PicturesDir, id + "_" + title + ext), new byte[0]);
			return Android.Net.Uri.Parse(MediaImages + "/" + id);
		}

		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			IEnumerable<string> files;
			if (uri?.ToString() == MediaImages)
			{
				// The projection and sort order are ignored: rows always carry all the cursor's
				// columns, newest file first. A selection is honoured only when it starts with the
				// id column, and then only its first argument is used.
				files = System.IO.Directory.GetFiles(PicturesDir).OrderByDescending(System.IO.File.GetLastWriteTimeUtc);
				if (selection != null && selection.StartsWith(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Id) && selectionArgs?.Length > 0)
					files = files.Where(f => Path.GetFileName(f).StartsWith(selectionArgs[0] + "_"));
			}
			else
			{
				string path = FilePath(uri);
				files = path != null && System.IO.File.Exists(path) ? new[] { path } : new string[0];
			}
			return new Android.Database.FileCursor(files.ToList());
		}
	}

	public class CursorLoader : Java.Lang.Object
	{
		readonly Context _context;
		readonly Android.Net.Uri _uri;
		readonly string[] _projection, _selectionArgs;
		readonly string _selection, _sortOrder;

		public CursorLoader(Context context, Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			_context = context; _uri = uri; _projection = projection; _selection = selection; _selectionArgs = selectionArgs; _sortOrder = sortOrder;
		}

		public Java.Lang.Object LoadInBackground() => (Java.Lang.Object)_context.ContentResolver.Query(_uri, _projection, _selection, _selectionArgs, _sortOrder);
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, KeyboardHidden = 32, ScreenSize = 1024, UiMode = 512 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public enum Permission { Denied = -1, Granted = 0 }

	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, ReverseLandscape = 8, ReversePortrait = 9 }

	public enum PackageInfoFlags { }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }
		public long LongVersionCode { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureTelephony = "android.hardware.telephony";

		/// <summary>
		/// Only telephony is reported; every other feature name gives false, whatever the real
		/// device would have.
		/// </summary>
		public bool HasSystemFeature(string name) => name == FeatureTelephony;

		/// <summary>The version the app's manifest (embedded Resources/AndroidManifest.xml of that package) gives.</summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				var manifest = Android.Content.Res.ResourceTable.File(asm, "AndroidManifest.xml")?.Root;
				if ((string)manifest?.Attribute("package") == packageName)
					return new PackageInfo { VersionName = (string)manifest.Attribute(android + "versionName"), LongVersionCode = (long?)manifest.Attribute(android + "versionCode") ?? 0 };
			}
			throw new NameNotFoundException(packageName);
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		/// <summary>The app's own launcher intent: it opens the main activity again.</summary>
		public Intent GetLaunchIntentForPackage(string packageName) =>
			Android.App.Activity.MainActivityType != null ? new Intent(null, Android.App.Activity.MainActivityType) : new Intent(Intent.ActionView);
	}
}

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
		public int[][] States { get; }
		public int[] Colors { get; }
	}

	public class TypedArray : Java.Lang.Object
	{
		/// <summary>No theme is loaded, so every attribute gives the default.</summary>
		public int GetColor(int index, int defValue) => defValue;
	}

	/// <summary>
	/// The app's resources: ids are looked up by value in the loaded assemblies' Resource designer
	/// classes, and values and layouts in their embedded Resources/ files.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources System = new Resources();

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		public string GetString(int id)
		{
			var found = ResourceTable.Find(id, "String");
			if (found == null) throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			var value = ResourceTable.Values(found.Value.Assembly, "string").FirstOrDefault(e => (string)e.Attribute("name") == found.Value.Name);
			return value?.Value ?? found.Value.Name;
		}

		/// <summary>A drawable that is a picture (drawable/NAME.png) comes as a bitmap drawable, as on Android.</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			var found = ResourceTable.Find(id, "Drawable");
			string resource = found?.Assembly.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/').EndsWith("Resources/drawable/" + found.Value.Name + ".png"));
			// An id with no matching PNG gives a bare drawable. Android throws
			// Resources.NotFoundException for an unknown id.
			if (resource == null) return new Android.Graphics.Drawables.Drawable { ResourceId = id };
			using (var stream = found.Value.Assembly.GetManifestResourceStream(resource))
				return new Android.Graphics.Drawables.BitmapDrawable(Android.Graphics.BitmapFactory.DecodeStream(stream)) { ResourceId = id };
		}

		/// <summary>
		/// Framework resources are never found here and always give 0. Android returns the
		/// framework's real id for names in the "android" package.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) => defPackage == "android" ? 0 : ResourceTable.FindId(name, defType);

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	static class ResourceTable
	{
		static string Kind(string defType) => char.ToUpperInvariant(defType[0]) + defType.Substring(1);

		static IEnumerable<(Assembly Assembly, Type Type)> Classes(string kind)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types.Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource"))
					yield return (asm, t);
			}
		}

		internal static (Assembly Assembly, string Name)? Find(int id, string kind)
		{
			foreach (var (asm, t) in Classes(kind))
				foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
					if (f.FieldType == typeof(int) && (int)f.GetValue(null) == id) return (asm, f.Name);
			return null;
		}

		internal static int FindId(string name, string defType)
		{
			foreach (var (_, t) in Classes(Kind(defType)))
			{
				var f = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
				if (f != null) return (int)f.GetValue(null);
			}
			return 0;
		}

		internal static XDocument File(Assembly asm, string name)
		{
			string resource = asm.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/').EndsWith("Resources/" + name));
			if (resource == null) return null;
			using (var stream = asm.GetManifestResourceStream(resource)) return XDocument.Load(stream);
		}

		internal static IEnumerable<XElement> Values(Assembly asm, string element) =>
			asm.GetManifestResourceNames().Where(n => n.Replace('\\', '/').Contains("Resources/values/"))
				.SelectMany(n => { using (var s = asm.GetManifestResourceStream(n)) return XDocument.Load(s).Root.Elements(element).ToList(); });
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		void Close();
		int GetColumnIndex(string columnName);
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
		bool MoveToFirst();
		bool MoveToNext();
	}

	/// <summary>Rows of files with the media store's columns.</summary>
	sealed class FileCursor : Java.Lang.Object, ICursor
	{
		static readonly string[] s_columns = { "_id", "_data", "_display_name", "title", "mime_type", "datetaken", "orientation" };
		readonly List<string> _files;
		int _position = -1;

		public FileCursor(List<string> files) { _files = files; }

		public int Count => _files.Count;
		public void Close() { }
		public int GetColumnIndex(string columnName) => Array.IndexOf(s_columns, columnName);

		public int GetColumnIndexOrThrow(string columnName)
		{
			int index = GetColumnIndex(columnName);
			if (index < 0) throw new ArgumentException("column '" + columnName + "' does not exist");
			return index;
		}

		public string GetString(int columnIndex)
		{
			string file = _files[_position], name = Path.GetFileName(file);
			switch (s_columns[columnIndex])
			{
				case "_id": return name.Split('_')[0];
				case "_data": return file;
				case "_display_name": return name;
				case "title": return Path.GetFileNameWithoutExtension(name);
				case "mime_type": return Path.GetExtension(name).ToLowerInvariant() == ".png" ? "image/png" : "image/jpeg";
				case "datetaken": return new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(file)).ToUnixTimeMilliseconds().ToString();
				default: return "0";
			}
		}

		public bool MoveToFirst() { _position = 0; return _files.Count > 0; }
		public bool MoveToNext() => ++_position < _files.Count;
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _text;
		Uri(string text) { _text = text; }

		public static readonly Uri Empty = new Uri(string.Empty);
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(File file) => new Uri("file://" + file.AbsolutePath);

		public string Scheme { get { int i = _text.IndexOf(':'); return i > 0 ? _text.Substring(0, i) : null; } }

		public string Path
		{
			get
			{
				if (!global::System.Uri.TryCreate(_text, UriKind.Absolute, out var u)) return null;
				return global::System.Uri.UnescapeDataString(u.AbsolutePath);
			}
		}

		public string LastPathSegment => global::System.IO.Path.GetFileName(Path);
		public override string ToString() => _text;
		public override bool Equals(object obj) => obj is Uri other && other._text == _text;
		public override int GetHashCode() => _text.GetHashCode();
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class ImageColumns
			{
				public const string DateTaken = "datetaken";
			}

			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse(Android.Content.ContentResolver.MediaImages);

				public static class InterfaceConsts
				{
					public const string Id = "_id";
					public const string Data = "_data";
					public const string DisplayName = "_display_name";
					public const string Title = "title";
					public const string MimeType = "mime_type";
					public const string DateTaken = "datetaken";
				}
			}
		}
	}

	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
	}

	public static class DocumentsContract
	{
		/// <summary>Media store rows have ids "image:N".</summary>
		public static string GetDocumentId(Android.Net.Uri documentUri) => "image:" + documentUri.LastPathSegment;
	}

	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device's id: made once and kept with the app's data, as Android keeps it per app.</summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				// Only the Android id is answered; every other secure setting gives null here,
				// even those that Android defines.
				if (name != AndroidId) return null;
				var prefs = Android.Content.SharedPreferences.Open("settings_secure");
				string id = prefs.GetString(name, null);
				if (id == null)
				{
					id = Guid.NewGuid().ToString("N").Substring(0, 16);
					prefs.Edit().PutString(name, id).Commit();
				}
				return id;
			}
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
			context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
		}
	}
}

namespace Android.Telephony
{
	/// <summary>No SIM card and no mobile network: operator and SIM fields are empty, as Android gives them then.</summary>
	public class TelephonyManager : Java.Lang.Object
	{
		public string NetworkOperator => string.Empty;
		public string NetworkOperatorName => string.Empty;
		public string SimCountryIso => string.Empty;
	}
}

namespace Android.Bluetooth
{
	public class BluetoothAdapter : Java.Lang.Object
	{
		/// <summary>This machine has no Bluetooth adapter.</summary>
		public static BluetoothAdapter DefaultAdapter => null;
		public string Name { get; }
		public string Address { get; }
	}
}
