/*
 * Builds a base page whose visible tree is nested wrappers: a page-level busy overlay holds a top
 * popup layer, which holds a second popup layer, which holds a toast layer. Inside the toast layer
 * sits a vertical stack with the navigation bar first and the caller's content second. The
 * navigation bar has a hamburger tap area on the left, an optional item slot on the right, and
 * breadcrumbs built from the navigation stack. A size handler trims those breadcrumbs to the
 * available width. While either popup layer is showing, the hamburger menu's swipe gesture is
 * turned off. Static helpers create pages by reflection and push them on the UI thread.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using MineVik.Data;
using MineVik.Utility;

namespace MineVik.MineVik
{
	public class BaseContentPage : ContentPage
	{
		/// <summary>
		/// Pairs a breadcrumb label with its position among the crumbs that were built. Pages
		/// titled as home are skipped, so this position is not the page's index in the navigation
		/// stack.
		/// </summary>
		public struct BreadCrumb
		{
			public Label Crumb;
			public int Index;
		}

		/// <summary>
		/// Content-level busy indicator. Its IsBusy and Message are bound to IsContentBusy and
		/// ContentIndicatorMessage in the constructor.
		/// </summary>
		public static readonly BindableProperty ActivityIndicatorProperty = BindableProperty.Create(
			"ActivityIndicator", typeof(ActivityIndicatorContentWrapper), typeof(BaseContentPage), null, BindingMode.OneWay);
		public ActivityIndicatorContentWrapper ActivityIndicator
		{
			get { return (ActivityIndicatorContentWrapper)GetValue(ActivityIndicatorProperty); }
			protected set { SetValue(ActivityIndicatorProperty, value); }
		}

		public static readonly BindableProperty ActivityIndicatorPageProperty = BindableProperty.Create(
			"ActivityIndicatorPage", typeof(ActivityIndicatorContentWrapper), typeof(BaseContentPage), null, BindingMode.OneWay);
		public ActivityIndicatorContentWrapper ActivityIndicatorPage
		{
			get { return (ActivityIndicatorContentWrapper)GetValue(ActivityIndicatorPageProperty); }
			protected set { SetValue(ActivityIndicatorPageProperty, value); }
		}

		public static readonly BindableProperty PopupLayoutProperty = BindableProperty.Create(
			"PopupLayout", typeof(PopupWrapper), typeof(BaseContentPage), null, BindingMode.OneWay);
		public PopupWrapper PopupLayout
		{
			get { return (PopupWrapper)GetValue(PopupLayoutProperty); }
			set { SetValue(PopupLayoutProperty, value); }
		}

		public static readonly BindableProperty PopupLayoutTopProperty = BindableProperty.Create(
			"PopupLayoutTop", typeof(PopupWrapper), typeof(BaseContentPage), null, BindingMode.OneWay);
		public PopupWrapper PopupLayoutTop
		{
			get { return (PopupWrapper)GetValue(PopupLayoutTopProperty); }
			set { SetValue(PopupLayoutTopProperty, value); }
		}

		public static readonly BindableProperty ToastLayoutProperty = BindableProperty.Create(
			"ToastLayout", typeof(ToastWrapper), typeof(BaseContentPage), null, BindingMode.TwoWay);
		public ToastWrapper ToastLayout
		{
			get { return (ToastWrapper)GetValue(ToastLayoutProperty); }
			set { SetValue(ToastLayoutProperty, value); }
		}

		/// <summary>
		/// Setting this assigns BindingContext first, which runs OnBindingContextChanged and passes
		/// the same view model to ActivityIndicator.
		/// </summary>
		protected ViewModels.BaseViewModel _BaseViewModel;
		public ViewModels.BaseViewModel BaseViewModel
		{
			get
			{
				return _BaseViewModel;
			}
			set
			{
				BindingContext = value;

				_BaseViewModel = value;
			}
		}

		private bool hide_bar;

		/// <summary>
		/// Right-hand slot of the navigation bar. It is filled through SetNavBarItem, and its tap
		/// raises NavBarItemClicked only while it has content.
		/// </summary>
		private ContentView NavBarItem { get; set; }
		private View NavigationBar { get; set; }
		public bool HideNavBar 
		{
			get 
			{
				return hide_bar;
			}

			set
			{
				hide_bar = value;
				// NavigationBar must already be built, or this throws; that is why the constructor
				// calls BuildNavbar before assigning HideNavBar.
				NavigationBar.IsVisible = !hide_bar;
			}
		}

		/// <summary>
		/// Hides ContentPage.Content, while base.Content keeps the outer wrapper tree. Index 1 is
		/// the caller's view because BuildContent always puts the navigation bar at index 0.
		/// </summary>
		public View Content
		{
			get 
			{
				return ((StackLayout)ToastLayout.Content).Children[1];
			}

			set 
			{
				ToastLayout.Content = BuildContent(value);
			}
		}

		public event EventHandler<EventArgs> NavBarItemClicked;
		public event EventHandler<EventArgs> HamIconClicked;
		public event EventHandler<EventArgs> BackButtonPressed;

		public void SetNavBarItem(View content)
		{
			if (content != null)
			{
				// Forces any item into a fixed 25x25 icon, centred inside the 55-unit slot.
				// Passing null clears the slot, which also disables the tap event.
				content.WidthRequest = 25;
				content.MinimumWidthRequest = 25;
				content.HeightRequest = 25;
				content.MinimumHeightRequest = 25;
				content.HorizontalOptions = LayoutOptions.Center;
			}

			NavBarItem.Content = content;
		}

		public BaseContentPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // The order below matters: ToastLayout must exist before the Content setter runs, and
            // each wrapper takes the previous layer as its content.
            BreadCrumbs = new List<BreadCrumb>();
			ToastLayout = new ToastWrapper { TopPadding = 70, BottomPadding = 70 };
			PopupLayout = new PopupWrapper { Content = ToastLayout };

			PopupLayout.Show += (sender, e) => 
			{
				// Saves the menu's current gesture state before disabling it, so Dismiss can
				// restore it. Both popup layers store into the same mdp_gesture_enabled field.
				if (HamburgerMenu.mdp != null)
				{
				    mdp_gesture_enabled = HamburgerMenu.mdp.IsGestureEnabled;
                    HamburgerMenu.mdp.IsGestureEnabled = false;
                }
			};

			PopupLayout.Dismiss += (sender, e) => 
			{
				if (HamburgerMenu.mdp != null)
				{
				    HamburgerMenu.mdp.IsGestureEnabled = mdp_gesture_enabled;
                }
			};

			PopupLayoutTop = new PopupWrapper { Content = PopupLayout };

			PopupLayoutTop.Show += (sender, e) => 
			{
				if (HamburgerMenu.mdp != null)
				{
				    mdp_gesture_enabled = HamburgerMenu.mdp.IsGestureEnabled;
                    HamburgerMenu.mdp.IsGestureEnabled = false;
                }
			};

			PopupLayoutTop.Dismiss += (sender, e) => 
			{
				if (HamburgerMenu.mdp != null)
				{
				    HamburgerMenu.mdp.IsGestureEnabled = mdp_gesture_enabled;
                }
			};

			// Setup the content page activity indicator
			ActivityIndicator = new ActivityIndicatorContentWrapper { };
			// These paths resolve against the view model because OnBindingContextChanged copies
			// the page's BindingContext onto this wrapper.
			ActivityIndicator.SetBinding(ActivityIndicatorContentWrapper.IsBusyProperty, "IsContentBusy");
			ActivityIndicator.SetBinding(ActivityIndicatorContentWrapper.MessageProperty, "ContentIndicatorMessage");

			// Setup the page activity indicator
			ActivityIndicatorPage = new ActivityIndicatorContentWrapper { Content = PopupLayoutTop };
			ActivityIndicatorPage.SetBinding(ActivityIndicatorContentWrapper.IsBusyProperty, "IsPageBusy");
			ActivityIndicatorPage.SetBinding(ActivityIndicatorContentWrapper.MessageProperty, "PageIndicatorMessage");

			// The page-level busy overlay is the outermost view, so when it is busy it sits over
			// the popups, toasts and navigation bar.
			base.Content = ActivityIndicatorPage;

			// Setup the nav bar content
			NavBarItem = new ContentView
			{
				WidthRequest = 55,
				HeightRequest = 55,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			var nbic_tap = new TapGestureRecognizer();
			nbic_tap.Tapped += (s, e) => 
			{
				if (NavBarItemClicked != null && NavBarItem.Content != null) NavBarItemClicked(this, null);
			};
			NavBarItem.GestureRecognizers.Add(nbic_tap);

			// Setup the Nav Bar
			NavigationBar = BuildNavbar();
			// BuildNavbar also assigns bread_layout, which the size and renderer handlers below
			// depend on.
			HideNavBar = false;

			// Set the Toast Layout Content
			Content = new StackLayout();

			this.SizeChanged += (sender, args) => 
			{
				try
				{
					// Skips the zero-size layout pass that can occur before the page is measured.
					if (this.Width.Equals(0) && this.Height.Equals(0)) return;

					// Leaves room equal to the two 55-unit side slots of the navigation bar.
					bread_crumb_width = App.PageWidth - 110;

					bread_layout.WidthRequest = bread_crumb_width;
					bread_layout.MinimumWidthRequest = bread_crumb_width;

					var char_size = Device.OnPlatform(.55, .5, 0.0);
					int text_size = 16;
					// Estimates how many characters fit, using a per-platform average glyph width
					// times the 16-point font. For example, on Android with a 300-unit width: 300
					// / (0.5 * 16) = 37 characters.
					int max_characters = (int)(bread_crumb_width / ((char_size * text_size)));

					int cnt = 0;

					foreach (var item in bread_layout.Children)
					{
						item.IsVisible = false;
					}

					// Walks from the newest crumb backwards, making each one visible until the
					// running character count overflows. Every child is a Label, since
					// BuildBreadCrumbs adds only labels, and each ">" divider counts as one
					// character.
					for (int i = bread_layout.Children.Count - 1; i >= 0; i--)
					{
						cnt += ((Label)bread_layout.Children[i]).Text.Length;

						if (cnt > max_characters)
						{
							// When the walk stops, this hides the divider just to the right, so
							// the visible run doesn't begin with ">". For example, with children
							// "Settings", ">", "Profile" and a limit of 9: Profile (7) and ">" (8)
							// fit, Settings (16) overflows, ">" is hidden, and only Profile shows.
							if (i + 1 < bread_layout.Children.Count && ((Label)bread_layout.Children[i + 1]).Text == ">")
							{
								bread_layout.Children[i + 1].IsVisible = false;
							}
							break;
						}

						bread_layout.Children[i].IsVisible = true;
					}
				}
				catch (Exception exc)
				{
					ExceptionHandler.HandleException(exc, true);
				}
			};

			this.SizeChanged += App.Current.PageSizeChanged;

			this.PropertyChanged += (sender, e) => 
			{
				// The renderer change is the first point where the page's Navigation is populated.
				// A page outside any navigation stack gets no bar; otherwise the crumbs are built
				// once.
				if (e.PropertyName == "Renderer")
				{
					if (this.Navigation.NavigationStack.Count == 0) NavigationBar.IsVisible = false;
					else if (bread_layout.Children.Count == 0) BuildBreadCrumbs();
				}
			};
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// ActivityIndicator is not placed under base.Content here, so it does not inherit the
			// context and is given it directly.
			ActivityIndicator.BindingContext = BindingContext;
		}

		bool mdp_gesture_enabled;
		StackLayout bread_layout;

		List<BreadCrumb> BreadCrumbs;
		double bread_crumb_width;

		public virtual void OnResume()
		{
		}

		public virtual void OnExit()
		{
		}

		protected override bool OnBackButtonPressed()
		{
			// Back closes an open PopupLayout first and consumes the press. PopupLayoutTop is not
			// checked here.
			if (PopupLayout.IsPopupActive)
			{
				PopupLayout.DismissLayout();
				return true;
			}
			else
			{
				if (this.Navigation.NavigationStack.Count > 1)
				{
					((BaseContentPage)this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count-1]).OnExit();
				}
			}

			return base.OnBackButtonPressed();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			App.Current.SetStatusbarColor(Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary_dark));

			// App.Current.Navigation tracks the page shown outside any modal.
			if (this.Navigation.ModalStack.Count == 0) App.Current.Navigation = this.Navigation;
			
			// Pages other than the hamburger menu's master take over the app-wide toast and popup
			// layers. This branch also runs when no menu exists, or when the page is the master
			// and a modal is open; in that case, when the top modal is a BaseContentPage, only the
			// popup layer is redirected.
			if (HamburgerMenu.mdp != null && HamburgerMenu.mdp.Master != this)
			{
				App.Current.ToastLayout = ToastLayout;
				App.Current.PopupLayout = PopupLayout;
			}
			else if (this.Navigation.ModalStack.Count > 0)
			{
				if (this.Navigation.ModalStack.Last() is BaseContentPage)
				{
					App.Current.PopupLayout = PopupLayout;
				}
			}
		}

		protected void SetupToast()
		{
			// BindingContext must already be a BaseViewModel, or the cast fails. Each call adds
			// one more handler, so calling it twice shows every toast twice.
			var vm = (global::MineVik.MineVik.ViewModels.BaseViewModel)this.BindingContext;
			vm.ToastMessage += (object sender, MobileShared.ContentEventArgs e) => 
			{
				var text = (string)e.Content;
				var toast = new TextToast(text);

				// Centres the toast horizontally and places it 20 units below the vertical centre
				// of the page.
				ToastLayout.ShowToast(toast, Constraint.RelativeToParent((RelativeLayout p) => { return (this.Width - toast.Width) / 2; }),
																		Constraint.RelativeToParent((RelativeLayout p) => { return (this.Height - toast.Height) / 2 + 20; }));
			};
		}

		private void BuildBreadCrumbs()
		{
			if (this.Navigation.NavigationStack != null && this.Navigation.NavigationStack.Count > 0)
			{
				var last = this.Navigation.NavigationStack.Last();

				int index = 0;

				foreach (Page p in this.Navigation.NavigationStack)
				{
					// Home-titled pages get no crumb unless they are the current page, and then
					// they get a plain, untappable label.
					if (p.Title != global::MineVik.MineVik.Resources.Strings.title_home)
					{
						// The current page's crumb is fully opaque and not tappable; earlier
						// crumbs are dimmed to half opacity and act as back links.
						var crumb = new Label { Text = p.Title, TextColor = Color.White, FontSize = 16, Opacity = p.Equals(last) ? 1 : .5, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap };

						if (!p.Equals(last))
						{
							var tap = new TapGestureRecognizer();
							tap.Tapped += (s, e) =>
							{
								// With only one crumb there is nowhere to go back to, so the tap
								// does nothing.
								if (BreadCrumbs.Count > 1)
								{
									BreadCrumbClicked((Label)s);
								}
							};

							crumb.GestureRecognizers.Add(tap);
						}

						bread_layout.Children.Add(crumb);

						// A divider follows each earlier crumb that has a title, never the last
						// crumb.
						if (!p.Equals(last) && !string.IsNullOrEmpty(p.Title))
						{
							var div = new Label { Text = ">", TextColor = Color.White, FontSize = 16, Opacity = .54f, FontAttributes = FontAttributes.Bold };
							bread_layout.Children.Add(div);
						}

						BreadCrumbs.Add(new BreadCrumb() { Crumb = crumb, Index = index++ });
					}

					else if (p.Title == global::MineVik.MineVik.Resources.Strings.title_home && p.Equals(last))
					{
						var crumb = new Label { Text = p.Title, TextColor = Color.White, FontSize = 16, Opacity = p.Equals(last) ? 1 : .5, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
						bread_layout.Children.Add(crumb);
					}
				}
			}
		}

		async void BreadCrumbClicked(Label crumb)
		{
			// Works out how many pages lie between the tapped crumb and the current one, and
			// removes them from just below the top of the stack. For example, in [Home, A, B, C,
			// D], tapping A (index 0, last 3) removes C then B, and the pop below leaves [Home,
			// A].
			int idx = BreadCrumbs.Find((x) => { return x.Crumb == crumb; }).Index;
			int last = BreadCrumbs.Last().Index;

			if (last - idx > 1)
			{
				for (int i = idx + 1; i < last; i++)
				{
					((BaseContentPage)Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]).OnExit();
					// Each removed page gets OnExit first, matching what the back button does.
					Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count-2]);
				}
			}


			((BaseContentPage)Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]).OnExit();
			// The current page is popped last, with animation, rather than removed, so the user
			// sees a normal back transition.
			await Navigation.PopAsync();
		}

		public View BuildNavbar()
		{
			// Root Layout
			var root = new AbsoluteLayout { HeightRequest = 55, MinimumHeightRequest = 55, BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };

			// Hamburger Menu Image 
			var ham_image = new Image { Source = "hamburger_icon.png", WidthRequest = 20, HeightRequest = 20, Margin = new Thickness(0, 0, 0, 15), VerticalOptions = LayoutOptions.End };

			// Hamburger Menu Content View -- take up entire view to make it clickable for the image -- not on the bar
			ContentView ham_icon = new ContentView { HeightRequest = 55, WidthRequest = 55, VerticalOptions = LayoutOptions.EndAndExpand };
			// A subscriber to HamIconClicked replaces the default action, which opens the
			// hamburger menu and expects HamburgerMenu.mdp to be set.
			ham_icon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
				{
					// To be clicked on a modal
					if (HamIconClicked != null)
					{
						HamIconClicked(this, EventArgs.Empty);
					}
					else
					{
						HamburgerMenu.mdp.IsPresented = true; 
					}
				})
			});


            // Nav Bar Item Touch Area
            ContentView item_icon = new ContentView { HeightRequest = 55, WidthRequest = 55, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.EndAndExpand };
			// A transparent 55x55 tap area placed over NavBarItem, using the same rule as the
			// item's own recogniser: the event fires only when the slot has content.
			item_icon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (NavBarItemClicked != null && NavBarItem.Content != null) NavBarItemClicked(this, null); }) });

			// Bread Crumb Layout
			bread_layout = new StackLayout{ Padding = 0, Spacing = 3, Margin = new Thickness((double)Device.OnPlatform(55, 0, 0), 0, 55, 15), IsClippedToBounds = true, VerticalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };

			// Both branches offset the crumbs by 55 units: on iOS through the left margin at X 0,
			// elsewhere through an absolute X of 55 with a zero left margin. The 55 right margin
			// keeps the crumbs clear of the item slot.
			if (Device.OS == TargetPlatform.iOS) root.Children.Add(bread_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			else root.Children.Add(bread_layout, new Rectangle(55, 0, 1, 1), AbsoluteLayoutFlags.HeightProportional | AbsoluteLayoutFlags.WidthProportional);

			// Add Views To The View
			root.Children.Add(ham_image, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			// Proportional X of 0 pins the hamburger image and its tap area to the left edge; X of
			// 1 below pins the item slot to the right edge.
			root.Children.Add(ham_icon, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

			root.Children.Add(NavBarItem, new Rectangle(1, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			root.Children.Add(item_icon, new Rectangle(1, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

			return root;
		}

		public void UpdateNavbar()
		{
			// Runs on the main thread because it changes views. Both lists are cleared together so
			// crumb indexes start again at 0. New labels start visible, and width trimming happens
			// only in the SizeChanged handler.
			Device.BeginInvokeOnMainThread(() => 
			{
				// Refresh Bread Crumbs
				bread_layout.Children.Clear();
				BreadCrumbs.Clear();

				BuildBreadCrumbs();
			});
		}

		public View BuildContent(View content)
		{
			// Sets the content to fill the space below the navigation bar. The same NavigationBar
			// instance is reused each time Content is assigned.
			content.HorizontalOptions = LayoutOptions.FillAndExpand;
			content.VerticalOptions = LayoutOptions.FillAndExpand;

			var page = new StackLayout { Spacing = 0, Padding = 0 };
			page.Children.Add(NavigationBar);
			page.Children.Add(content);

			return page;
		}

		public static async Task<T> BuildPage<T>(params object[] paramArray)
		{
			try
			{
				// Creates T through the constructor that matches paramArray. On Android it does so
				// on the worker thread; elsewhere it posts the work to the main thread and the
				// worker blocks on the event until it is done.
				return await Task.Run(() =>
				{
					T display_page = default(T);
					var wh = new ManualResetEvent(false);

					if (Device.RuntimePlatform == "Android")
					{
						display_page = (T)Activator.CreateInstance(typeof(T), paramArray);
						wh.Set();
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								display_page = (T)Activator.CreateInstance(typeof(T), paramArray);
							}
							finally
							{
								// Set runs in finally so WaitOne can't block forever if
								// construction throws; in that case display_page stays default.
								wh.Set();
							}
						});

					}

					wh.WaitOne();
					return display_page;
				});
			}
			catch
			{
				// Any failure, including a constructor exception on the Android path, produces
				// default(T) instead of an exception.
				return default(T);
			}
		}

		public void NavigateModalToPage(Type page_type, params object[] paramArray)
		{
			// Construction runs on a background task on Android and on the calling thread
			// elsewhere; the push is always posted to the main thread. Nothing is awaited, so the
			// caller sees no exceptions from either step.
			if (Device.RuntimePlatform == "Android")
			{
				Task.Run(() =>
				{
					Page display_page = (Page)Activator.CreateInstance(page_type, paramArray);
					Device.BeginInvokeOnMainThread(async () =>
					{
						await this.Navigation.PushModalAsyncSingle(display_page, true);
					});
				});
			}
			else
			{
				Page display_page = (Page)Activator.CreateInstance(page_type, paramArray);
				Device.BeginInvokeOnMainThread(async () =>
				{
					await this.Navigation.PushModalAsyncSingle(display_page, true);
				});
			}
		}

		public static void NavigateToPage(INavigation Navigation, Type page_type, params object[] paramArray)
		{
			// Constructs the page on the calling thread and posts only the push to the main
			// thread.
			Page display_page = (Page)Activator.CreateInstance(page_type, paramArray);
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Navigation.PushAsyncSingle(display_page, true);
			});
		}

		public void SetNavBarColor(Color color)
		{
			// Overrides the primary color that BuildNavbar gives the bar.
			NavigationBar.BackgroundColor = color;
		}

		public async Task<bool> PrePromptPermission(string title, string message, string confirm, string deny)
		{
			// Returns true when the user picks confirm and false for deny.
			return await DisplayAlert(title, message, confirm, deny);
		}
	}
}
