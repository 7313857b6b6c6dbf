/*
 * Builds the doctor profile page from an entity list and an index: it creates a
 * DoctorProfileViewModel, makes it the BindingContext, and lays out a fixed-height header card
 * above a scrollable body of statistics, more-info and options cards. The view model's
 * AutoPullDown and AutoPullUp events open and close the inherited pull-down on the main thread.
 * The page forwards its appearing and disappearing calls to the ContactInfo view, which
 * SetupLayout creates.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Utils;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.MineVik.Interfaces;
using MineVik.Data.Core.Ocean;

namespace MineVik.MineVik
{
	public class DoctorProfilePage : BaseProfilePage
	{
		private ContactInfo contact_info;
		private DoctorProfileViewModel _vm;

		/// <summary>
		/// _vm must be created before SetupLayout runs, because SetupLayout passes it to
		/// ContactInfo and DoctorOptionsCard.
		/// </summary>
		public DoctorProfilePage (List<EntityListItem> list, int index)
		{
			Title = MineVik.Resources.Strings.title_doctor_prof;

			_vm = new DoctorProfileViewModel (list, index);
			_vm.AutoPullDown += (sender, e) => {
				// Both handlers post the pull-down change to the main thread, so the UI is updated
				// there no matter which thread raises the event.
				Device.BeginInvokeOnMainThread(()=>{
					ShowPullDown();
				});
			};

			_vm.AutoPullUp += (sender, e) => {
				Device.BeginInvokeOnMainThread(()=>{
					ClosePullDown();
				});
			};
			BindingContext = _vm;
			EntityID = _vm.EntityID;
			SetupLayout ();
		}

		protected override void SetupLayout ()
		{
			base.SetupLayout ();
			// The mugshot tap is only hooked up when entity images are supported and the device
			// has a camera; otherwise the mugshot keeps whatever state the base layout gave it.
			if (Program.FeatureSupported (enumAppFeature.EntityImages) && DependencyService.Get<IDeviceHelper> ().HasCameraSupport ()) {
				vwProfileMugshot.IsEnabled = true;
				vwProfileMugshot.MugshotTapped += async (object sender, EventArgs e) => {
					if (await App.Current.CheckCameraExternalStoragePermissions()) {
						// The photo is taken only if the permission check returns true. Capture
						// size and quality are read from settings on each tap, and the result goes
						// to the inherited ImageCaptureCallback.
						DependencyService.Get<ICamera>().TakePhotoAsync(ImageCaptureCallback,  Program.GetImageCaptureSizeSetting().Size, Program.GetImageCaptureQualitySetting().Quality);
					}
				};
			}
			vwProfileMugshot.Orientation = StackOrientation.Vertical;
			DoctorHeaderExtraContent doctor_content = new DoctorHeaderExtraContent ();
			// The header extra content and the statistics card below are both shown only while
			// StatisticLicense is true.
			doctor_content.SetBinding(IsVisibleProperty, "StatisticLicense", BindingMode.OneWay, null, null);
			StackLayout top = new StackLayout {
				Spacing = 10,
				Padding = new Thickness (10,10,10,0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				MinimumHeightRequest = Device.OnPlatform (ios_head_min, droid_head_min, 0),
				HeightRequest = Device.OnPlatform (ios_head_min, droid_head_min, 0),
				Children = {
					vwProfileMugshot,
					doctor_content
				}
			};
			StackLayout doctorStack = new StackLayout {
				Children = { top, _contact_buttons}
			};

			contact_info = new ContactInfo (_vm);
			
			StackLayout headerStack = new StackLayout {
				Children = {
					doctorStack,
					contact_info
				}
			};
			header_card = new Card(){
				HasShadow = false,
				CornerRadius = 0,
				Content = headerStack,
			};
			header_card.GestureRecognizers.Add (_up_gesture);
			header_card.GestureRecognizers.Add (_down_gesture);
			header_card.GestureRecognizers.Add (_left_gesture);
			header_card.GestureRecognizers.Add (_right_gesture);

			//Filling the page
			DoctorOptionsCard options_card = new DoctorOptionsCard (_vm, this);

			DoctorStatisticsCard st_card =  new DoctorStatisticsCard ();
			st_card.SetBinding (IsVisibleProperty, "StatisticLicense", BindingMode.OneWay, null, null);
			DoctorMoreInfoCard more_info_card = new DoctorMoreInfoCard ();
			more_info_card.SetBinding (IsVisibleProperty, "ShowMoreDoctorInfo", BindingMode.OneWay, null, null);

			StackLayout body = new StackLayout {
				Spacing = 20,
				Padding = new Thickness (10, 10, 10, 10),
				Orientation = StackOrientation.Vertical,
				Children = {
					st_card,
					more_info_card,
					options_card
				}
			};

			StackLayout ss = new StackLayout {
				Children = {
					new ScrollView(){
						Content = body
					}
				}
			};

			RelativeLayout page = new RelativeLayout ();
			// Children are added in drawing order, so the header covers the body and the slide
			// indicator sits on top of the header. The scrolling body starts at y = min and takes
			// the rest of the parent's height.
			page.Children.Add (ss, 
				Constraint.Constant (0), 
				Constraint.Constant (min),
				Constraint.RelativeToParent ((p) => { return p.Width; }),
				Constraint.RelativeToParent ((p) => { return p.Height - min; }));
			page.Children.Add (header_card, 
				Constraint.Constant (0), 
				Constraint.Constant (0),
				Constraint.RelativeToParent ((p) => { return p.Width; }),
				Constraint.Constant (min));
			// The indicator is inset 1 unit on each side and ends 1 unit above the header's bottom
			// edge. For example, with min 200 and slide_image_height 10 it spans y 189 to 199.
			page.Children.Add (slide_indicator, 
				Constraint.Constant (1) ,
				Constraint.Constant (min - slide_image_height - 1),
				Constraint.RelativeToParent ((p) => { return p.Width - 2;} ),
				Constraint.Constant (slide_image_height));
			ActivityIndicator.Content = page;
			Content = ActivityIndicator;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// contact_info is only set in SetupLayout, which the constructor calls, so it exists
			// before the page can appear.
			contact_info.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			contact_info.OnDisappearing ();
		}
	}
}
