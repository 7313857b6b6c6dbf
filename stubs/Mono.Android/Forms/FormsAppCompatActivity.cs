// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity and the platform behind it:
// LoadApplication makes the app current and shows its main page; the platform sends the pages'
// Appearing/Disappearing as Android's does (main page changes, modal pushes and pops, navigation
// page pushes and pops, tab and flyout changes) and prints one line per page shown:
// PAGE <TypeName> "<Title>". Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : Activity
	{
		Application _application;
		bool _started;

		/// <summary>
		/// Nothing in this stub reads these values, while Xamarin.Forms inflates them as the
		/// toolbar and tab layouts.
		/// </summary>
		public static int ToolbarResource { get; set; }
		public static int TabLayoutResource { get; set; }

		protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

		protected void LoadApplication(Application application)
		{
			if (application == null) throw new ArgumentNullException(nameof(application));
			_application = application;
			Xamarin.Forms.Application.SetCurrentApplication(application);
			Platform.Attach(application);
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (_application == null) return;
			if (_started) _application.SendResume();
			else { _started = true; _application.SendStart(); }
		}

		protected override void OnPause()
		{
			_application?.SendSleep();
			base.OnPause();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) => base.OnActivityResult(requestCode, resultCode, data);
		public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig) => base.OnConfigurationChanged(newConfig);

		/// <summary>The back key: the current page handles it, else the activity closes.</summary>
		public override void OnBackPressed()
		{
			var page = Platform.CurrentPage(_application);
			if (page == null || !page.SendBackButtonPressed()) base.OnBackPressed();
		}
	}

	/// <summary>
	/// Shows pages (sends Appearing/Disappearing and prints each page shown) and makes renderers:
	/// the one registered for the element's type (ExportRenderer), else a plain one.
	/// </summary>
	public static class Platform
	{
		static readonly HashSet<Page> s_hooked = new HashSet<Page>();

		[Obsolete("CreateRenderer(VisualElement) is obsolete as of version 2.5. Please use CreateRendererWithContext(VisualElement, Context) instead.")]
		public static IVisualElementRenderer CreateRenderer(VisualElement element) => CreateRendererWithContext(element, Forms.Context);

		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var type = Internals.Registrar.Registered.GetHandlerTypeForObject(element);
			IVisualElementRenderer renderer = null;
			if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
				renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null ? Activator.CreateInstance(type, context) : Activator.CreateInstance(type));
			// An element with no registered renderer gets a plain VisualElementRenderer here,
			// where Xamarin.Forms uses its default renderer.
			renderer = renderer ?? new VisualElementRenderer<VisualElement>(context);
			renderer.SetElement(element);
			return renderer;
		}

		internal static void Attach(Application app)
		{
			// In this stub the console line is all a shown page produces, while Xamarin.Forms lays
			// out and draws the page's renderer.
			app.PageAppearing += (s, page) => Console.WriteLine($"PAGE {page.GetType().Name} \"{page.Title}\"");
			var navigation = new ModalNavigation(app);
			app.NavigationProxy.Inner = navigation;
			Page shown = app.MainPage;
			app.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) shown = app.MainPage; };
			app.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName != nameof(Application.MainPage)) return;
				var old = shown;
				shown = app.MainPage;
				RunOnMain(() =>
				{
					navigation.Clear();
					Hide(old);
					Show(app.MainPage);
				});
			};
			RunOnMain(() => Show(app.MainPage));
		}

		internal static Page CurrentPage(Application app) =>
			app == null ? null : app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

		static void RunOnMain(Action action) => Device.BeginInvokeOnMainThread(action);

		internal static void Show(Page page)
		{
			if (page == null) return;
			Hook(page);
			page.SendAppearing();
			if (page is FlyoutPage flyout) { Show(flyout.Flyout); Show(flyout.Detail); }
		}

		internal static void Hide(Page page)
		{
			page?.SendDisappearing();
			if (page is FlyoutPage flyout) { Hide(flyout.Flyout); Hide(flyout.Detail); }
		}

		/// <summary>Follows a container's own page changes, as its renderer would.</summary>
		static void Hook(Page page)
		{
			if (!s_hooked.Add(page)) return;
			switch (page)
			{
				case NavigationPage nav:
					nav.Pushed += (s, e) => { Hide(PreviousOf(nav, e.Page)); Show(e.Page); };
					nav.Popped += (s, e) => { Hide(e.Page); Show(nav.CurrentPage); };
					nav.PoppedToRoot += (s, e) => { foreach (var p in ((PoppedToRootEventArgs)e).PoppedPages) Hide(p); Show(nav.CurrentPage); };
					Hook(nav.CurrentPage);
					break;
				case MultiPage<Page> multi:
					Page current = multi.CurrentPage;
					multi.CurrentPageChanged += (s, e) => { Hide(current); current = multi.CurrentPage; Show(current); };
					foreach (var child in multi.Children) Hook(child);
					break;
				case FlyoutPage flyout:
					Page detail = flyout.Detail;
					flyout.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName != nameof(FlyoutPage.Detail) || flyout.Detail == detail) return;
						Hide(detail); detail = flyout.Detail; Show(detail);
					};
					if (detail != null) Hook(detail);
					break;
			}
		}

		static Page PreviousOf(NavigationPage nav, Page page)
		{
			var stack = nav.Navigation.NavigationStack;
			int i = stack.ToList().IndexOf(page);
			return i > 0 ? stack[i - 1] : null;
		}

		/// <summary>The app-wide modal stack, as the Android platform keeps it.</summary>
		sealed class ModalNavigation : INavigation
		{
			readonly Application _app;
			readonly List<Page> _modals = new List<Page>();

			public ModalNavigation(Application app) { _app = app; }

			Page Current => _modals.LastOrDefault() ?? _app.MainPage;

			internal void Clear() => _modals.Clear();

			public IReadOnlyList<Page> ModalStack => _modals.ToList();
			public IReadOnlyList<Page> NavigationStack => new List<Page>();

			public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
			public Task PushModalAsync(Page modal, bool animated)
			{
				var tcs = new TaskCompletionSource<bool>();
				RunOnMain(() =>
				{
					Hide(Current);
					_modals.Add(modal);
					Show(modal);
					tcs.SetResult(true);
				});
				return tcs.Task;
			}

			public Task<Page> PopModalAsync() => PopModalAsync(true);
			public Task<Page> PopModalAsync(bool animated)
			{
				var tcs = new TaskCompletionSource<Page>();
				RunOnMain(() =>
				{
					var modal = _modals.LastOrDefault();
					if (modal == null) { tcs.SetResult(null); return; }
					_modals.RemoveAt(_modals.Count - 1);
					Hide(modal);
					Show(Current);
					tcs.SetResult(modal);
				});
				return tcs.Task;
			}

			public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
			public Task<Page> PopAsync() => PopAsync(true);
			public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
			public Task PopToRootAsync() => PopToRootAsync(true);
			public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
			public Task PushAsync(Page page) => PushAsync(page, true);
			public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
			public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
		}
	}
}
