// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android's Forms.Init): makes the served
// Xamarin.Forms usable with no device. Init sets Device.PlatformServices (the main-thread queue,
// timers, named sizes, RuntimePlatform "Android", the loaded assemblies), the device info, the
// system resources provider, and registers the [assembly: Dependency], ExportRenderer and
// ExportEffect types of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static Context s_context;

		[Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
		public static Context Context => s_context;

		public static bool IsInitialized { get; private set; }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void Init(Context activity, Bundle bundle)
		{
			s_context = activity;
			if (IsInitialized) return;
			LoadReferences(Assembly.GetEntryAssembly());
			LoadReferences(Assembly.GetCallingAssembly());
			LoadReferences(activity?.GetType().Assembly);
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			// The idiom is always Phone and the flow direction always left to right in this stub,
			// while Xamarin.Forms picks Phone or Tablet from the screen size and takes the
			// direction from the device's layout direction.
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
			var register = typeof(DependencyService).GetMethods().First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1);
			foreach (var assembly in Device.PlatformServices.GetAssemblies())
				foreach (var dependency in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
					register.MakeGenericMethod((Type)dependency.ConstructorArguments[0].Value).Invoke(null, null);
			IsInitialized = true;
		}

		/// <summary>
		/// Loads the app's referenced assemblies (not the runtime's own), as an Android app has them
		/// all loaded.
		/// </summary>
		static void LoadReferences(Assembly root)
		{
			if (root == null) return;
			string runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
			var seen = new HashSet<string> { root.GetName().Name };
			var pending = new Queue<Assembly>(new[] { root });
			while (pending.Count > 0)
				foreach (var name in pending.Dequeue().GetReferencedAssemblies())
				{
					if (File.Exists(Path.Combine(runtime, name.Name + ".dll")) || !seen.Add(name.Name)) continue;
					try { pending.Enqueue(Assembly.Load(name)); } catch (IOException) { }
				}
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
		public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportCellAttribute : HandlerAttribute
	{
		public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
	{
		public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		static Android.Util.DisplayMetrics Metrics => Android.App.Application.Context.Resources.DisplayMetrics;
		public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);
		public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);
		public override double ScalingFactor => Metrics.Density;
	}

	/// <summary>The platform's default styles (Device.Styles) as Android sizes them.</summary>
	sealed class ResourcesProvider : ISystemResourcesProvider
	{
		/// <summary>
		/// The sizes here are fixed numbers, while Xamarin.Forms reads each style's size from the
		/// Android theme's text appearances.
		/// </summary>
		public IResourceDictionary GetSystemResources()
		{
			var resources = new ResourceDictionary();
			void Add(string key, double size, FontAttributes attributes = FontAttributes.None) =>
				resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size }, new Setter { Property = Label.FontAttributesProperty, Value = attributes } } };
			Add(Device.Styles.TitleStyleKey, 24, FontAttributes.Bold);
			Add(Device.Styles.SubtitleStyleKey, 16);
			Add(Device.Styles.BodyStyleKey, 14);
			Add(Device.Styles.CaptionStyleKey, 12);
			Add(Device.Styles.ListItemTextStyleKey, 18);
			Add(Device.Styles.ListItemDetailTextStyleKey, 14);
			return resources;
		}
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient s_http = new HttpClient();

		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// This stub always reports Light, while Xamarin.Forms reports Dark when the device is in
		/// night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);

		public Ticker CreateTicker() => new MainThreadTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 12;
				case NamedSize.Medium: return 14;
				case NamedSize.Large: return 18;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Title: return 24;
				default:
					return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
						|| typeof(SearchBar).IsAssignableFrom(targetElementType) || typeof(Picker).IsAssignableFrom(targetElementType) ? 18 : 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(Android.App.Application.Context.FilesDir.Path);

		public void OpenUriAction(Uri uri) =>
			Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => BeginInvokeOnMainThread(() =>
			{
				if (!callback()) timer.Dispose();
			}), null, interval, interval);
			lock (s_timers) s_timers.Add(timer);
		}

		static readonly List<Timer> s_timers = new List<Timer>();

		public void QuitApplication() => (Forms.Context as Android.App.Activity)?.Finish();

		/// <summary>The size of the element's text in its font (nothing else has a native size here).</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			// Xamarin.Forms asks the element's native view for its size, but this stub measures
			// the text of a Label, Button, Entry or Editor with SkiaSharp and counts one line as
			// 1.2 times the font size. For example, text 300 wide at size 14 with a width limit of
			// 100 wraps to 3 lines, giving width 100 and height 16.8 × 3 = 50.4.
			string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text ?? string.Empty;
			double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? (view as Editor)?.FontSize ?? 14;
			using (var paint = new SkiaSharp.SKPaint { TextSize = (float)fontSize })
			{
				double width = paint.MeasureText(text), height = fontSize * 1.2;
				if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
				{
					height *= Math.Ceiling(width / widthConstraint);
					width = widthConstraint;
				}
				return new SizeRequest(new Size(width, height));
			}
		}

		sealed class MainThreadTicker : Ticker
		{
			Timer _timer;
			protected override void EnableTimer() =>
				_timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals(16)), null, 0, 16);
			protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
		}

		sealed class AppStorage : IIsolatedStorageFile
		{
			readonly string _root;
			public AppStorage(string root) { _root = root; }
			string Full(string path) => Path.Combine(_root, path);

			public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
		}
	}
}
