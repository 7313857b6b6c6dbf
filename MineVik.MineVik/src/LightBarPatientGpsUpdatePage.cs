using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Page where staff set a patient's arrival status for one appointment; one button is built per
    /// status item the view model supplies.
    /// </summary>
    public class LightBarPatientGpsUpdatePage : BaseContentPage
    {
        private Guid apt_id;
        private LightBarViewModel vm;

        public LightBarPatientGpsUpdatePage(LightBarViewModel m, Guid aptid)
        {
            Title = Strings.title_update;

            // *********************
            // INITIALIZE VARIABLES
            // *********************
            vm = m;
            // Kept so every status change sent from this page targets the appointment it was
            // opened for.
            apt_id = aptid;

            BindingContext = vm;

            // Clean up gps update event so we don't multiple subscriptions
            vm.UpdatedGpsAppt -= UpdatedGPS;

            // Pass the required appointment id to the vm and update gps as event handler
            vm.UpdatedGpsAppt += UpdatedGPS;

            // Make sure we get the correct patient gps status options
            vm.SetupPatientGpsUpdatePage();

            // *********************
            // SETUP NAVIGATION BAR
            // *********************
            var tooltip = new Image {
                Source = "dots.png",
                HeightRequest = 25,
                WidthRequest = 15
            };
            SetNavBarItem(tooltip);

            NavBarItemClicked += (sender, e) => {
                // Ignored while the view model is busy so the page can't be left mid-update.
                if (vm.IsContentBusy)
                    return;
                // Navigate to the treatment card page
                NavigateToPage(Navigation, typeof(TreatmentCardPage),
                    new Object[] { vm.PatientId, vm.PatientName });
            };

            SetupLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribe again when the page is shown; the -= keeps a single subscription
            vm.UpdatedGpsAppt -= UpdatedGPS;
            vm.UpdatedGpsAppt += UpdatedGPS;
        }

        protected override void OnDisappearing()
        {
            // A page that is not shown must not react to status results
            vm.UpdatedGpsAppt -= UpdatedGPS;
            base.OnDisappearing();
        }

        private void SetupLayout()
        {
            // *********************
            // SETUP FOR AN APPOINTMENT
            // *********************
            // Create and populate the stacklayout so the buttons don't take up the whole page
            StackLayout contents_sl = new StackLayout
            {
                Padding = 10,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Dynamically create the buttons based on the status items
            foreach (PatientGPSStatusItem status in vm.PatientGPSStatusItems)
            {
                // Contrast the text
                var contrast_color = Utilities.GetContrastingColor(status.BackgroundColor);
                // Setup the button label
                var status_label = new Label
                {
                    FontSize = 14,
                    TextColor = contrast_color,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Bind
                status_label.BindingContext = status;
                status_label.SetBinding(Label.TextProperty, "Description");
                // Setup the button
                var status_button = new ViewButton
                {
                    CornerRadius = 5,
                    StrokeColor = Color.Black,
                    Color = status.BackgroundColor,
                    View = status_label,
                    // If a button has a "seated" status check for withdraw otherwise disable
                    IsEnabled = (!status.IsSeated)
                };

                // Bind
                status_button.BindingContext = status;
                status_button.SetBinding(ViewButton.StrokeWidthProperty, "StrokeWidth");

                status_button.Clicked += async (s, args) =>
                {
                    // Going back to an earlier status asks for confirmation; a forward step is
                    // sent directly with the flag set to true.
                    if (vm.IsPreviousStatus(status))
                    {

                        var msg_popup = new ConfirmPopup
                        {
                            Title = Strings.confirm,
                            Message = vm.GenerateConfirm(),
                            ConfirmBtnText = Strings.yes,
                            DenyBtnText = Strings.no
                        };

                        // Yes sends the status with the flag true, the same as a forward step.
                        msg_popup.Confirmed += (sender2, e2) =>
                        {
                            // If backout event is selected send a "withdrew" status to patient
                            vm.SelectedGpsStatus(status, apt_id, true);
                            PopupLayout.DismissLayout();
                        };

                        // No still sends the chosen status, with the flag false, so the tap is
                        // never dropped.
                        msg_popup.Cancelled += (sender2, e2) =>
                        {
                            // Send the actual status to the patient
                            vm.SelectedGpsStatus(status, apt_id, false);
                            PopupLayout.DismissLayout();
                        };

                        // The background gesture is switched back on here because the failure
                        // popup turns it off.
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.ShowPopup(msg_popup);
                    }
                    else
                        vm.SelectedGpsStatus(status, apt_id, true);
                };

                // Add the buttons to the stack layout (vertical by default)
                contents_sl.Children.Add(status_button);
            }

            ScrollView sv = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = contents_sl
            };
            // The scroll view goes inside the activity indicator so the busy overlay covers the
            // buttons.
            ActivityIndicator.Content = sv;
            Content = ActivityIndicator;
        }

        /// <summary>
        /// Handles the view model's result; args.Content must be a bool, or the cast throws.
        /// </summary>
        private void UpdatedGPS(object sender, ContentEventArgs args)
        {
            if ((bool)args.Content)
            {
                // The result may arrive off the UI thread, so navigation and popups are marshalled
                // to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Go back to the Arrived/EOT page as this one is no longer necessary
                    await Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Throw up a notification popup
                    var alert_poup = new NotificationPopup
                    {
                        Title = Strings.popup_update_failed_title,
                        Message = Strings.popup_update_failed_apt_msg
                    };

                    alert_poup.Confirmed += (s, e) =>
                    {
                        PopupLayout.DismissLayout();
                        PopupLayout.EnableBackgroundGesture = true;
                    };

                    // Turned off so the failure notice can only be closed with its button, which
                    // turns it back on.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(alert_poup);
                });
            }
        }
    }
}
