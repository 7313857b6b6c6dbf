/*
 * Shows a patient's profile, opened from a list of entities at a given position, with a header
 * that can be pulled down over a scrollable options card. The view model raises AutoPullDown and
 * AutoPullUp, which open or close that header on the main thread. SetupLayout extends the base
 * layout with a specialty tab strip that asks the view model to load data for the chosen tab. It
 * also adds a header card carrying the base page's swipe gestures, with height min. Appear and
 * disappear are passed on to contact_info, and on tablets the menu swipe gesture is switched off
 * while the page is shown.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineVik.DataModel;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class PatientProfilePage:BaseProfilePage
	{
		ContactInfo contact_info;
		private PatientProfileViewModel _vm;

		public PatientProfilePage(List<EntityListItem> list, int index)
		{
			Title = MineVik.Resources.Strings.title_patient_prof;
			// min is the collapsed header height: the platform header height plus 25, or 0 on the
			// third OnPlatform option.
			min = Device.OnPlatform (ios_header_height + 25, droid_header_height + 25, 0);

			_vm = new PatientProfileViewModel(list,index);
			// ShowPullDown and ClosePullDown change the layout, so they are always posted to the
			// main thread, whichever thread raised the event.
			_vm.AutoPullDown += delegate(object sender, EventArgs e) {
				Device.BeginInvokeOnMainThread( () => {
					ShowPullDown();
				});
			};
			_vm.AutoPullUp += delegate(object sender, EventArgs e) {
				Device.BeginInvokeOnMainThread( () => {
					ClosePullDown();
				});
			};
			BindingContext = _vm;
			// EntityID is read from the view model after it is built. The mugshot tap handler uses
			// it.
			EntityID = _vm.EntityID;
			SetupLayout ();
		}
	
		protected override void SetupLayout () {
			base.SetupLayout ();

			// Opens the images page, passing the entity id, the patient's other id and the mugshot
			// name as constructor arguments.
			vwProfileMugshot.MugshotTapped+= delegate(object sender, EventArgs e) {
				BaseContentPage.NavigateToPage(Navigation,typeof(PatientImagesPage),new object[] { EntityID,_vm.PatOtherId,_vm.ProfileMugshot.Name });
			};
				
			vwProfileMugshot.Padding = new Thickness (0, 0, 0, 150);

			var PatientHeader = new PatientHeaderExtraContent ();

			var mugshot_layout = new StackLayout { Spacing = 10 };
			mugshot_layout.Padding = new Thickness (10, 10, 10, 30);
			mugshot_layout.Orientation = StackOrientation.Horizontal;
			mugshot_layout.HorizontalOptions = LayoutOptions.Center;
			mugshot_layout.MinimumHeightRequest = Device.OnPlatform (ios_head_min, droid_head_min,0);
			mugshot_layout.HeightRequest = Device.OnPlatform (ios_head_min, droid_head_min, 0);
			mugshot_layout.Children.Add (vwProfileMugshot);
			mugshot_layout.Children.Add (PatientHeader);

			TabContainer PatientTabContainer = new TabContainer
			{
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				SelectorColor = Color.Yellow,
				HeightRequest = 30,
				MinimumHeightRequest = 30,
			};

			PatientTabContainer.SetBinding (VisualElement.IsVisibleProperty, "MultiSpecVisible");
			PatientTabContainer.SetBinding<PatientProfileViewModel> (global::MineVik.MobileShared.Views.TabContainer.PagesProperty, v => v.PatSpSource);

			PatientTabContainer.TabSelected += delegate(object sender, ContentEventArgs e) {
				// e.Content holds the tab value as a boxed int, and this cast unboxes it.
				int tabSelected = (int)e.Content;
				_vm.LoadPatInfoBySpecialty(tabSelected);
			};

			var innerheader = new StackLayout ();
			innerheader.Children.Add (mugshot_layout);
			innerheader.Children.Add (_contact_buttons);

			contact_info = new ContactInfo (_vm);
			var header = new StackLayout ();
			header.Children.Add (innerheader);
			header.Children.Add (contact_info);

			header_card = new Card {
				CornerRadius = 0,
				Content = header,
				HasShadow = false
			};

			// Attaches the base page's four swipe recognizers to the header card.
			header_card.GestureRecognizers.Add (_up_gesture);
			header_card.GestureRecognizers.Add (_down_gesture);
			header_card.GestureRecognizers.Add (_left_gesture);
			header_card.GestureRecognizers.Add (_right_gesture);

			var OptionsCard = new PatientOptionsCard(_vm, this);

			var center_opts = new StackLayout { Spacing = 5 };
			center_opts.Padding = 10;
			center_opts.Children.Add (OptionsCard);

			var scroll_center_opts = new StackLayout();
			scroll_center_opts.Children.Add (new ScrollView{ Content = center_opts });

			var MainLayout = new RelativeLayout ();

			// The options area starts at y = min and takes the rest of the height. With a parent
			// 800 high and min 225, it gets 575.
			MainLayout.Children.Add (scroll_center_opts,
				Constraint.Constant(0),
				Constraint.Constant(min),
				Constraint.RelativeToParent((p) => { return p.Width; }),
				Constraint.RelativeToParent((p) => { return p.Height - min; })
			);

			// The header card is added after the options area, so it is drawn above it.
			MainLayout.Children.Add (header_card,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => { return p.Width; }),
				Constraint.Constant(min)
			);

			// The slide indicator sits 1 unit above the header's bottom edge and is inset 1 unit
			// on each side.
			MainLayout.Children.Add (slide_indicator,
				Constraint.Constant (1),
				Constraint.Constant (min - slide_image_height - 1),
				Constraint.RelativeToParent ((p) => { return p.Width - 2; }),
				Constraint.Constant (slide_image_height)
			);

			var all = new StackLayout { Spacing = 0 };
			all.Children.Add (PatientTabContainer);
			all.Children.Add (MainLayout);

			ActivityIndicator.Content = all;
			Content = ActivityIndicator;
		}

		protected override void OnAppearing() {
			base.OnAppearing ();
			contact_info.OnAppearing ();

			// This is switched off only on tablets and turned back on in OnDisappearing, so the
			// two must stay paired.
			if (Device.Idiom == TargetIdiom.Tablet) {
				HamburgerMenu.mdp.IsGestureEnabled = false;
			}
		}

		protected override void OnDisappearing() {
			base.OnDisappearing ();
			contact_info.OnDisappearing ();

			if (Device.Idiom == TargetIdiom.Tablet) {
				HamburgerMenu.mdp.IsGestureEnabled = true;
			}
		}

	}
}
