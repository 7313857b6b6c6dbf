/*
 * Builds the signed-in employee's profile page on top of BaseProfilePage. The constructor creates
 * the view model, sends its auto pull-down and pull-up events to the main thread, binds the view
 * model and copies its EntityID, and only then builds the layout. SetupLayout stacks the mugshot,
 * the locations list, the contact buttons and the contact info into a header card with swipe
 * gestures. It positions that card and a slide indicator in a RelativeLayout wrapped by the
 * activity indicator. When entity images and a camera are available, tapping the mugshot takes a
 * photo.
 */
using System;
using Xamarin.Forms;

using MineVik.DataModel.Core.Entities;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Employees;
using MineVik.MobileShared.Views;
using MineVik.Data;
using MineVik.Utility;
using static MineVik.Data.Core.FileCache;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.Resources;
using MineVik.VoiceCommand;

namespace MineVik.MineVik
{
	public class EmployeeProfilePage : BaseProfilePage
	{
		EmployeeProfileViewModel _vm;

		public EmployeeProfilePage()
		{
			Title = Strings.et_employee;

			//setup our bindings
			_vm = new EmployeeProfileViewModel("");
            _vm.AutoPullDown += (sender, e) =>
            {
                // The view model raises AutoPullUp from a Task.Run background task, so the UI
                // changes are marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowPullDown();
                });
            };
            _vm.AutoPullUp += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ClosePullDown();
                });
            };
            BindingContext = _vm;
            EntityID = _vm.EntityID;

			// This must run after _vm is set, because SetupLayout passes _vm to ContactInfo.
			SetupLayout();
		}

		protected override void SetupLayout()
		{
			base.SetupLayout();

			EmployeeHeaderExtraContent extra = new EmployeeHeaderExtraContent();
			StackLayout layouts = new StackLayout
			{
				Children = { vwProfileMugshot, extra},
				Spacing = 10,
				Padding = new Thickness(10, 10, 10, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions=LayoutOptions.Center,
				MinimumHeightRequest = Device.OnPlatform(ios_head_min,droid_head_min,0),
				HeightRequest = Device.OnPlatform(ios_head_min,droid_head_min,0)
			};
			StackLayout parent = new StackLayout
			{
				Children = { layouts, _contact_buttons }
			};

			ContactInfo ci = new ContactInfo(_vm);

			StackLayout main = new StackLayout
			{
				Children = { parent, ci }
			};

			header_card = new Card()
			{
				CornerRadius = 0,
				HasShadow = false,
				Content = main,
			};

			header_card.GestureRecognizers.Add(_up_gesture);
			header_card.GestureRecognizers.Add(_down_gesture);
			header_card.GestureRecognizers.Add(_left_gesture);
			header_card.GestureRecognizers.Add(_right_gesture);

			RelativeLayout holder = new RelativeLayout();

			// The header card spans the full parent width at the fixed height min, anchored at the
			// top left.
			holder.Children.Add(
				header_card,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => { return p.Width; }),
				Constraint.Constant(min)
			);
			// The indicator is inset by 1 on each side and sits just inside the card's bottom
			// edge. For example, with min 200 and slide_image_height 10, it is placed at y 189
			// with height 10, ending at 199.
			holder.Children.Add(
				this.slide_indicator,
				Constraint.Constant(1),
				Constraint.Constant(min - slide_image_height - 1),
				Constraint.RelativeToParent((p) => { return p.Width - 2;}),
				Constraint.Constant(slide_image_height)
			);

			ActivityIndicator.Content = holder;
			Content = ActivityIndicator;

			// The mugshot becomes tappable only when the feature flag and the device camera check
			// both pass; otherwise it keeps its existing state.
			if (Program.FeatureSupported(enumAppFeature.EntityImages) && DependencyService.Get<IDeviceHelper>().HasCameraSupport())
			{
				vwProfileMugshot.IsEnabled = true;
				vwProfileMugshot.MugshotTapped += async (object sender, EventArgs e) =>
				{
					// Permissions are awaited first. If the check returns false, the tap does
					// nothing and no photo is taken.
					if(await App.Current.CheckCameraExternalStoragePermissions())
					{
						// The captured bytes are delivered to ImageCaptureCallback, using the size
						// and quality settings stored in Program.
						DependencyService.Get<Interfaces.ICamera>().TakePhotoAsync
						(
							new OceanAsyncCallback<byte[]>(ImageCaptureCallback),
							Program.GetImageCaptureSizeSetting().Size,
							Program.GetImageCaptureQualitySetting().Quality
						);
					}

				};
			}

			vwProfileMugshot.Padding = 0;
		}
	}
}
