/*
 * Updates the status of one chair from a list of colored status buttons. The constructor
 * subscribes to UpdatedChair and has the view model prepare statuses for chair_id. It then builds
 * one button per status, disabling the button for the status already in effect. A click selects
 * that status and sends the update; the view model answers through UpdatedChair, where true pops
 * the page and false shows a failure popup. The navigation bar item opens the treatment card for
 * the view model's patient.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;

namespace MineVik.MineVik
{
	public class LightBarUpdatePage : BaseContentPage
	{
		LightBarViewModel vm;

		public LightBarUpdatePage(LightBarViewModel m, Guid chair_id)
		{
			Title = MineVik.Resources.Strings.title_update;

			vm = m;
			// Removing before adding keeps this page subscribed only once; the subscription is
			// dropped when the page disappears and restored when it appears again, so a closed
			// page never runs the handler.
			vm.UpdatedChair -= UpdatedChair;
			vm.UpdatedChair += UpdatedChair;
			// Must run before SetupLayout, which reads LightBarStatusItems and IsCurrentStatus
			// once while building the buttons.
			vm.SetupLightBarStatusUpdatePage(chair_id);
			BindingContext = vm;

			Image nav_bar_btn = new Image { Source = "dots.png", HeightRequest = 25, WidthRequest = 15 };

			SetNavBarItem(nav_bar_btn);
			NavBarItemClicked += (sender, e) =>
			{
				// Taps are ignored while IsContentBusy is true.
				if (vm.IsContentBusy) return;

				// PatientId and PatientName are passed, in that order, as the arguments for
				// TreatmentCardPage.
				NavigateToPage(Navigation, typeof(TreatmentCardPage), new object[] { vm.PatientId, vm.PatientName });
			};

			SetupLayout();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			vm.UpdatedChair -= UpdatedChair;
			vm.UpdatedChair += UpdatedChair;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			vm.UpdatedChair -= UpdatedChair;
		}

		void SetupLayout()
		{
			// List Layout
			StackLayout list_layout = new StackLayout
			{
				Padding = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 5
			};

			CheckBox button = new CheckBox
			{
				Color = Color.FromHex(MineVik.Resources.Colors.primary)
			};
			button.SetBinding(CheckBox.IsCheckedProperty, "FlashOnLightbar", BindingMode.TwoWay);

			Label flash_light_label = new Label
			{
				FontSize = 18,
				Text = MineVik.Resources.Strings.lbl_flash_on_lightbar,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center
			};

			StackLayout left = new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children = {
					button,
					flash_light_label
				}
			};

			list_layout.Children.Add(left);

			foreach (LightBarStatusItem status in vm.LightBarStatusItems)
			{
				Color contrasting_color = Utilities.GetContrastingColor(status.Color);

				Label lbl = new Label
				{
					FontSize = 14,
					TextColor = contrasting_color,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					BindingContext = status
				};
				lbl.SetBinding(Label.TextProperty, "Description");

				MobileShared.Views.ViewButton btn = new MobileShared.Views.ViewButton
				{
					CornerRadius = 5,
					StrokeColor = Color.Black,
					Color = status.Color,
					View = lbl,
					IsEnabled = !vm.IsCurrentStatus(status)
				};

				btn.BindingContext = status;
				btn.SetBinding(MobileShared.Views.ViewButton.StrokeWidthProperty, "StrokeWidth");
				btn.Clicked += (s, args) =>
				{
					// The clicked status reaches the view model only through SelectedChairStatus,
					// because UpdateChairStatus is called without arguments; the two calls run in
					// this order.
					vm.SelectedChairStatus(status);
					vm.UpdateChairStatus();
				};

				list_layout.Children.Add(btn);
			}

			ScrollView scroll_view = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			scroll_view.Content = list_layout;
			ActivityIndicator.Content = scroll_view;
			Content = ActivityIndicator;
		}

		void UpdatedChair(object sender, ContentEventArgs args)
		{
			// Content must be a bool, or the cast throws. Success pops with PopAsync, so this page
			// has to be pushed onto the navigation stack rather than shown modally.
			if ((bool)args.Content)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PopAsync();
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					NotificationPopup popup = new NotificationPopup
					{
						Title = MineVik.Resources.Strings.popup_update_failed_title,
						Message = MineVik.Resources.Strings.popup_update_failed_chair_msg
					};

					popup.Confirmed += (s, e) =>
					{
						PopupLayout.DismissLayout();
						PopupLayout.EnableBackgroundGesture = true;
					};

					// The background gesture stays off until Confirmed turns it back on.
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(popup);
				});
			}
		}
	}
}
