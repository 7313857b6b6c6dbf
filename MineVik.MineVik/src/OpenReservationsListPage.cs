/*
 * Modal Xamarin.Forms page that lists open reservations from a shared ScheduleSearchViewModel and
 * lets the user book one through a popup. The constructor hooks the view model's scheduled-success
 * and scheduled-failure events, sets it as binding context and builds the layout. OnAppearing and
 * OnDisappearing re-attach and detach those hooks, so they respond only while the page is shown.
 * Tapping a row loads it into the view model and opens an appointment popup whose field buttons
 * push search pages that write back into that same view model. Success shows a notification whose
 * confirmation raises this page's ScheduleSuccess event; failure shows a centered toast.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.ViewTemplates;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class OpenReservationsListPage : BaseContentPage
	{ 
		/// <summary>
		/// Shared with the SearchModalPage instances pushed from the popup; as binding context, the
		/// property names passed to SetBinding below must exist on it.
		/// </summary>
		private ScheduleSearchViewModel vm;

		/// <summary>
		/// Raised only after the user confirms the success notification, not when the view model
		/// reports success.
		/// </summary>
		public event EventHandler<EventArgs> ScheduleSuccess;

		public OpenReservationsListPage (ScheduleSearchViewModel m)
		{
			vm = m;

			// Removing before adding keeps at most one subscription per handler, so construction
			// followed by OnAppearing does not attach twice and show two popups for one result.
			vm.ScheduledSuccess -= OnScheduledSuccess;
			vm.ScheduledSuccess += OnScheduledSuccess;
			vm.ScheduledFailure -= OnScheduledFailure;
			vm.ScheduledFailure += OnScheduledFailure;

			BindingContext = vm;

			SetupLayout ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Re-attaches what OnDisappearing removed, for example when a pushed modal search page
			// closes and this page appears again.
			vm.ScheduledSuccess -= OnScheduledSuccess;
			vm.ScheduledSuccess += OnScheduledSuccess;
			vm.ScheduledFailure -= OnScheduledFailure;
			vm.ScheduledFailure += OnScheduledFailure;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// While detached, results raised by the view model show no popup or toast on this
			// page.
			vm.ScheduledSuccess -= OnScheduledSuccess;
			vm.ScheduledFailure -= OnScheduledFailure;
		}

		public void SetupLayout ()
		{
			BoxView headerColor = new BoxView () { Color = Color.FromHex (Colors.primary) };
            headerColor.HeightRequest = 55;
            headerColor.MinimumHeightRequest = 55;
            headerColor.HorizontalOptions = LayoutOptions.FillAndExpand;

			// Device.OnPlatform picks the size by platform: 40 on iOS, 50 on Android, 0 on Windows
			// Phone.
			ViewButton closeBtn = new ViewButton()
			{
				ShapeType = ShapeType.Circle, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start,
                StrokeWidth = 0, WidthRequest = Device.OnPlatform<int>(40, 50, 0), MinimumWidthRequest = Device.OnPlatform<int>(40, 50, 0), HeightRequest = Device.OnPlatform<int>(40, 50, 0), MinimumHeightRequest = Device.OnPlatform<int>(40, 50, 0),
                BackgroundColor = Color.FromHex(Colors.primary), View = new ArrowIcon{ IconColor = Color.White, VerticalOptions=LayoutOptions.CenterAndExpand },
				Margin = new Thickness(10, 0, 0, 0)
			};
			// Pops the topmost modal page, which closes this page when it was pushed modally.
			closeBtn.Clicked += (sender, e) => {
                Device.BeginInvokeOnMainThread(async () => {
					await this.Navigation.PopModalAsync();
				});
			};

			Label titleLabel = new Label () {  Text = Strings.title_open_reservations, FontSize = 20, TextColor = Color.White, Margin = new Thickness(60,0,0,0), VerticalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Bold };

            AbsoluteLayout headerContent = new AbsoluteLayout () { HeightRequest = 55, MinimumHeightRequest = 55, BackgroundColor = Color.FromHex(Colors.primary), HorizontalOptions = LayoutOptions.FillAndExpand };
            // With PositionProportional and HeightProportional, the rectangle means x and y of 0
            // (left, top), an absolute width of 55 and the full header height.
            headerContent.Children.Add (headerColor, new Rectangle (0, 0.0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
            // The title spans the whole header; its left margin of 60 keeps the text clear of the
            // 55-wide button slot.
            headerContent.Children.Add (titleLabel, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Added last so the button sits above the full-width title and receives taps.
            headerContent.Children.Add (closeBtn, new Rectangle (0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

			Image icon = new Image () { HeightRequest = 24, WidthRequest=24, Source = "ic_room.png" };
			Label lblSelection = new Label () { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.End };
			lblSelection.SetBinding (Label.TextProperty, "LocationSelection");

            StackLayout headerLocation = new StackLayout { Margin = new Thickness(0, 10, 0, 10), HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
			headerLocation.Children.Add (icon);
			headerLocation.Children.Add (lblSelection);

			ListView reservationsList = new ListView () { HasUnevenRows = true, Footer = "" };
			reservationsList.ItemTemplate = new DataTemplate (typeof(OpenReservationCell));
			reservationsList.BackgroundColor = Color.White;
			reservationsList.SeparatorVisibility = SeparatorVisibility.None;
			reservationsList.SetBinding (ListView.ItemsSourceProperty, "OpenReservations");

			reservationsList.ItemSelected += (sender, e) => {
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // ignores that second event.
                if(e.SelectedItem == null) {
                    return;
                }
                var reservation_item = (OpenReservationItem)e.SelectedItem;
                // Clearing the selection lets the same row be tapped again, since ItemSelected
                // fires only when the selection changes.
                reservationsList.SelectedItem = null;
                // The tapped reservation goes into the view model before the popup is built; the
                // same item is passed again to ScheduleAppointment on confirm.
                vm.SetupAppointmentPopup(reservation_item);
                Device.BeginInvokeOnMainThread(() => {
                    AddAppointmentPopup appointmentPopup = new AddAppointmentPopup();
                    appointmentPopup.PatientSearchSelected += async (sender2, e2) => {
                        // A new patient search page is created on each tap; the chosen entity's ID
                        // and IndexName go to the view model, then the search modal is popped.
                        SearchSchPatientsModalPage searchPage = new SearchSchPatientsModalPage();
                        searchPage.PatientSelected += (sender3, e3) => {
                            var item = (global::MineVik.DataModel.Settings.RecentEntity)e3.Content;
                            vm.PatientPopupSelected(item.ID, item.IndexName);
                            this.Navigation.PopModalAsync();
                        };
                        await this.Navigation.PushModalAsyncSingle(searchPage, true); 
                    };
                    appointmentPopup.ProviderSearchSelected += async(sender2, e2) => {
                        // Provider, assistant, appointment type and specialty all reuse
                        // SearchModalPage over the shared view model, with PrepareSearchPage
                        // called with the SearchType before the page is created.
                        vm.PrepareSearchPage(SearchType.Provider);
                        await this.Navigation.PushModalAsyncSingle(new SearchModalPage(vm), true);
                    };
                    appointmentPopup.AssistantSearchSelected += async (sender2, e2) => {
                        vm.PrepareSearchPage(SearchType.Assistant);
                        await this.Navigation.PushModalAsyncSingle(new SearchModalPage(vm), true);
                    };
                    appointmentPopup.AppointmentTypeSelected += async (sender2, e2) => {
                        vm.PrepareSearchPage(SearchType.TypesFromClass);
                        await this.Navigation.PushModalAsyncSingle(new SearchModalPage(vm), true);
                    };
                    appointmentPopup.SpecialtySelected += async (sender2, e2) => {
                        vm.PrepareSearchPage(SearchType.Specialty);
                        await this.Navigation.PushModalAsyncSingle(new SearchModalPage(vm), true);
                    };
                    appointmentPopup.ValidateApptMinutes += (sender2, e2) => {
                        vm.ValidateApptMinutes();
                    };
                    // The popup is dismissed before scheduling starts; the outcome returns through
                    // ScheduledSuccess or ScheduledFailure.
                    appointmentPopup.Confirmed += (sender2, e2) => {
                        this.PopupLayout.DismissLayout();
                        vm.ScheduleAppointment(reservation_item);
                    };
                    appointmentPopup.Cancelled += (sender2, e2) => {
                        // Cancelling re-enables the background gesture that was turned off before
                        // the popup was shown.
                        this.PopupLayout.DismissLayout();
                        this.PopupLayout.EnableBackgroundGesture = true;
                        vm.LeavePopup();
                    };
                    
                    // Background gesture is disabled while the appointment popup is open, so its
                    // own buttons decide how it closes.
                    this.PopupLayout.EnableBackgroundGesture = false;
                    this.PopupLayout.ShowPopup(appointmentPopup);
                });
            };

			ActivityIndicator activityLoading = new ActivityIndicator
			{
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			activityLoading.SetBinding(VisualElement.IsVisibleProperty, "ActivityVis");

			Label lblEmpty = new Label () { Text = Strings.no_results, FontSize = 24, Opacity=0.5, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand };
			lblEmpty.SetBinding (Label.IsVisibleProperty, "NoResults");

			// List, spinner and empty label all fill the same area; their IsVisible bindings to
			// ActivityVis and NoResults decide which overlays the list, with the label added last
			// and drawn on top.
			AbsoluteLayout listContent = new AbsoluteLayout () { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			listContent.Children.Add (reservationsList, new Rectangle (0.0, 0.0, 1, 1), AbsoluteLayoutFlags.All);
			listContent.Children.Add (activityLoading, new Rectangle (0.0, 0.0, 1, 1), AbsoluteLayoutFlags.All);
			listContent.Children.Add (lblEmpty, new Rectangle (0.0, 0.0, 1, 1), AbsoluteLayoutFlags.All);

			StackLayout content = new StackLayout () { Spacing=0 };
			content.Children.Add (headerContent);
			content.Children.Add (headerLocation);
			content.Children.Add (listContent);

			Content = content;
		}

		/// <summary>
		/// args.Content carries the message text and is cast to string; showing the popup is
		/// marshalled onto the main thread.
		/// </summary>
		private void OnScheduledSuccess(object sender, ContentEventArgs args) {
			NotificationPopup popUpSuccess = new NotificationPopup();
			popUpSuccess.Title = Strings.pu_title_success;
			popUpSuccess.Message = (string)args.Content;
			popUpSuccess.Confirmed += (s, args2) => {
				OnScheduleSuccess();
			};

			PopupLayout.EnableBackgroundGesture = false;
			Device.BeginInvokeOnMainThread(() => {
				PopupLayout.ShowPopup(popUpSuccess);
			});
		}

		private void OnScheduledFailure(object sender, EventArgs args) {
			TextToast toast = new TextToast(Strings.toast_schedule_apt_error);
			// Centers the toast: x = (page width − toast width) / 2, so a 400-wide page and
			// 200-wide toast give 100; y is centered likewise, plus 20 on Android.
			ToastLayout.ShowToast(toast, Constraint.RelativeToParent((RelativeLayout p) => { return (this.Width - toast.Width) / 2; }),
			                      Constraint.RelativeToParent((RelativeLayout parent) => { return ((this.Height - toast.Height) / 2) + Device.OnPlatform<int>(0, 20, 0); }));
		}

		private void OnScheduleSuccess() {
			// The null check keeps the call from throwing when nobody has subscribed.
			if(ScheduleSuccess != null) {
				ScheduleSuccess.Invoke(this, EventArgs.Empty);
			}
	}
  }
}
