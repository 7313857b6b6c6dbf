/*
 * Lets the user pick a light bar status for one GPS appointment and reports the outcome. The
 * constructor has the view model prepare statuses for the appointment's AptID before SetupLayout
 * builds one colored button per status; each button sends its status and the appointment to
 * UpdateLightBarStatus. The answer comes back through the view model's UpdatedChair event. True
 * closes the page if it was shown modally and raises SuccessfullyUpdated, while false shows a
 * failure popup. A header with a back button that calls RevertGpsStatus appears only in modal use.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using NControl.Controls;

using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
	public class GPSLightBarUpdatePage : BaseContentPage
	{
		bool is_modal;
		Models.GpsAppointmentItem gps_item;

		PatientGPSViewModel vm;

		public event EventHandler<EventArgs> SuccessfullyUpdated;

		/// <summary>
		/// ismodal decides whether the header is shown and whether success pops the modal stack.
		/// </summary>
		public GPSLightBarUpdatePage(PatientGPSViewModel m, Models.GpsAppointmentItem item, bool ismodal)
		{
			Title = MineVik.Resources.Strings.title_lighting_system;

			vm = m;
			is_modal = ismodal;
			gps_item = item;
			// Must come before SetupLayout, which reads LightBarStatusItems once to build the
			// buttons; items added afterwards get no button.
			vm.SetupLightBarStatusUpdatePage(item.AptID);
			BindingContext = vm;

			SetupLayout();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscribed only while shown, so a shared view model does not keep closed pages
			// listening; removing before adding keeps a single subscription.
			vm.UpdatedChair -= UpdatedChair;
			vm.UpdatedChair += UpdatedChair;
		}

		protected override void OnDisappearing()
		{
			vm.UpdatedChair -= UpdatedChair;
			base.OnDisappearing();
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
			// The binding is two-way, so ticking the box writes FlashOnLightbar back to the view
			// model set as BindingContext.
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

			// The label and the button bind to the status item itself, so Description and
			// StrokeWidth follow that item rather than the view model.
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

				ViewButton btn = new ViewButton
				{
					CornerRadius = 5,
					StrokeColor = Color.Black,
					Color = status.Color,
					View = lbl,
					BindingContext = status,
				};
				btn.SetBinding(ViewButton.StrokeWidthProperty, "StrokeWidth");
				// The foreach variable is fresh on each iteration, so each button sends its own
				// status, not the last one in the list.
				btn.Clicked += (s, args) =>
				{
					vm.UpdateLightBarStatus(status, gps_item);
				};

				list_layout.Children.Add(btn);
			}

			// Header
			StackLayout header = BuildHeader();
			// In non-modal use the header and its PopModalAsync back button stay hidden.
			header.IsVisible = is_modal;

			ScrollView scroll_view = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			scroll_view.Content = list_layout;
			StackLayout layout = new StackLayout();
			layout.Children.Add(header);
			layout.Children.Add(scroll_view);
			// The layout goes inside the base page's ActivityIndicator container, which then
			// becomes the page content.
			ActivityIndicator.Content = layout;
			Content = ActivityIndicator;
		}

		StackLayout BuildHeader()
		{
			// Cancel button
			ViewButton cancelBtn = new ViewButton
			{
        		WidthRequest = 50,
        		MinimumWidthRequest = 50,
				ShapeType = ShapeType.RoundedRectangle,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				CornerRadius = 0,
				StrokeWidth = 0,
				View = new SvgImage
				{
					SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
					SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + "." + "arrow_back.svg",
ColorMapping = "#000000=#FFFFFF",
					HeightRequest = 35,
					WidthRequest = 35,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions=LayoutOptions.Center
				}
			};

			cancelBtn.Clicked += async (object sender, EventArgs e) =>
			{
				// Leaving through the back arrow always calls RevertGpsStatus first, then closes
				// the modal.
				vm.RevertGpsStatus();
				await Navigation.PopModalAsync();
			};

			Label lbl = new Label
			{
				Text = MineVik.Resources.Strings.title_lighting_system,
				FontSize = 20,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			StackLayout inner_grid = new StackLayout
			{
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				Spacing = 0,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Horizontal,
				Children = {
					cancelBtn,
					lbl
				}
			};

			return inner_grid;
		}

		void UpdatedChair(object sender, ContentEventArgs args)
		{
			// Content must be a bool; any other value throws InvalidCastException. Both branches
			// move to the main thread, so navigation and popups work whichever thread raised the
			// event.
			if ((bool)args.Content)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (is_modal)
					{
						await Navigation.PopModalAsync();
					}

					// Raised after the modal pop completes. In non-modal use the page stays open
					// and subscribers decide what follows.
					OnSuccessfullyUpdated();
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

					// The background gesture is switched off while the popup is up and switched
					// back on only in Confirmed, so the two calls stay paired.
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(popup);
				});
			}
		}

		void OnSuccessfullyUpdated()
		{
			// The null check skips the call when nobody has subscribed.
			if (SuccessfullyUpdated != null)
			{
				SuccessfullyUpdated(this, EventArgs.Empty);
			}
		}
	}
}
