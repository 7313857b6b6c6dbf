/*
 * Builds a page that lists a patient's GPS statuses as colored buttons and lets the user pick one
 * through the view model. The constructor gives the appointment item to the view model before
 * SetupLayout reads the status list, so that order matters. Clicking a previous status first asks
 * for confirmation and passes the yes or no answer to SelectedGpsStatus as a boolean; any other
 * status is selected at once. Seated statuses then open a modal light bar update page. The view
 * model reports the result through UpdatedGpsAppt: true pops this page, and false shows a failure
 * notice.
 */
using System;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RtfPipe;
using MineVik.MobileShared.Views;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace MineVik.MineVik
{
    public class PatientGpsUpdatePage : BaseContentPage
    {
        GpsAppointmentItem gps_item;
        PatientGPSViewModel vm;

        public PatientGpsUpdatePage(PatientGPSViewModel m, GpsAppointmentItem item)
        {
            Title = MineVik.Resources.Strings.title_update;
            vm = m;
            BindingContext = vm;
            // Removing the handler before adding it keeps one subscription per handler; the page
            // unsubscribes when it disappears and subscribes again when it appears, so a closed
            // page never handles an update.
            vm.UpdatedGpsAppt -= UpdatedGPS;
            vm.UpdatedGpsAppt += UpdatedGPS;

            gps_item = item;
            // This must run before SetupLayout, because SetupLayout iterates
            // vm.PatientGPSStatusItems and calls IsCurrentStatus for each item.
            vm.SetupPatientGpsUpdatePage(gps_item);

            var image = new Image
            {
                Source = ImageSource.FromFile("dots.png"),
                HeightRequest = 25,
                WidthRequest = 15,
            };

            SetNavBarItem(image);
            NavBarItemClicked += (sender, e) =>
            {
                // Taps on the nav bar are ignored while the view model is busy, so the treatment
                // card page is not opened in the middle of an update.
                if (vm.IsContentBusy)
                {
                    return;
                }

                // The patient id and then the name are passed as the constructor arguments of
                // TreatmentCardPage.
                NavigateToPage(Navigation, typeof(TreatmentCardPage), new object[] { vm.PatientId, vm.PatientName });
            };

            SetupLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.UpdatedGpsAppt -= UpdatedGPS;
            vm.UpdatedGpsAppt += UpdatedGPS;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.UpdatedGpsAppt -= UpdatedGPS;
        }

        void SetupLayout()
        {
            var content_stack = new StackLayout
            {
                Spacing = 5,
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            foreach (var status in vm.PatientGPSStatusItems)
            {
                // The text color is worked out from each status's background color so the label
                // stays readable on its own button.
                Color txt_color = Utilities.GetContrastingColor(status.BackgroundColor);

                var label = new Label
                {
                    FontSize = 14,
                    TextColor = txt_color,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.BindingContext = status;
                // The label is bound rather than assigned, so a change to the status's Description
                // updates the button text.
                label.SetBinding(Label.TextProperty, "Description");

                // IsEnabled is set once here, not bound, so the current status's button is
                // disabled when the page is built and is not checked again if the current status
                // changes later.
                var view_btn = new ViewButton
                {
                    CornerRadius = 5f,
                    StrokeColor = Color.Black,
                    Color = status.BackgroundColor,
                    View = label,
                    IsEnabled = !vm.IsCurrentStatus(status)
                };

                view_btn.BindingContext = status;
                // The outline width comes from the status item through a binding, so the view
                // model can change it for each status while the page is shown.
                view_btn.SetBinding(ViewButton.StrokeWidthProperty, "StrokeWidth");

                view_btn.Clicked += async (s, e) =>
                {

                    // Confirmation does not block the change. Whether the user answers yes or no,
                    // SelectedGpsStatus is called, with true or false, and a seated status opens
                    // the light bar page either way.
                    if (vm.IsPreviousStatus(status))
                    {
                        var popup = new ConfirmPopup
                        {
                            Title = MineVik.Resources.Strings.confirm,
                            Message = vm.GenerateConfirm(),
                            ConfirmBtnText = MineVik.Resources.Strings.yes,
                            DenyBtnText = MineVik.Resources.Strings.no
                        };

                        popup.Confirmed += async (sender2, e2) =>
                        {
                            vm.SelectedGpsStatus(status, true);
                            PopupLayout.DismissLayout();
                            if (status.IsSeated)
                            {
                                // The light bar page is shown modally, and when it reports success
                                // this page is popped from the navigation stack.
                                var update = new GPSLightBarUpdatePage(vm, gps_item, true);
                                update.SuccessfullyUpdated += (sender, e) =>
                                {
                                    Navigation.PopAsync();
                                };

                                await Navigation.PushModalAsyncSingle(update, false);                               
                            }
                        };

                        popup.Cancelled += async (sender2, e2) =>
                        {
                            vm.SelectedGpsStatus(status, false);
                            PopupLayout.DismissLayout();
                            if (status.IsSeated)
                            {
                                var update = new GPSLightBarUpdatePage(vm, gps_item, true);
                                update.SuccessfullyUpdated += (sender, e) =>
                                {
                                    Navigation.PopAsync();
                                };

                                await Navigation.PushModalAsyncSingle(update, false);                               
                            }
                        };

                        // Background gestures are turned on for this confirm popup. The failure
                        // notice in UpdatedGPS turns them off until its button is pressed.
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.ShowPopup(popup);
                        // This return keeps the direct selection below from also running after the
                        // popup is shown.
                        return;
                    }

                    // A status that is not a previous one is selected at once, with true.
                    vm.SelectedGpsStatus(status, true);
                    if (status.IsSeated)
                    {
                        var update = new GPSLightBarUpdatePage(vm, gps_item, true);
                        update.SuccessfullyUpdated += (sender, e) =>
                        {
                            Navigation.PopAsync();
                        };

                        await Navigation.PushModalAsyncSingle(update, false);                       
                    }
                };

                content_stack.Children.Add(view_btn);
            }

            var scrollview = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = content_stack
            };

            // The scroll view goes inside the base page's ActivityIndicator container, and that
            // container, not the scroll view, becomes the page content.
            ActivityIndicator.Content = scrollview;

            Content = ActivityIndicator;
        }

        /// <summary>
        /// args.Content is unboxed to bool, so the event must carry a boolean. A null or non-bool
        /// Content makes the cast throw.
        /// </summary>
        void UpdatedGPS(object sender, global::MineVik.MobileShared.ContentEventArgs args)
        {
            if ((bool)args.Content)
            {
                // Both branches run their navigation and popup work through
                // Device.BeginInvokeOnMainThread, so the event can be raised from any thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var popup = new NotificationPopup
                    {
                        Title = MineVik.Resources.Strings.popup_update_failed_title,
                        Message = MineVik.Resources.Strings.popup_update_failed_apt_msg
                    };
                    popup.Confirmed += (s, e) =>
                    {
                        PopupLayout.DismissLayout();
                        PopupLayout.EnableBackgroundGesture = true;
                    };

                    // Background gestures are turned off so the notice can only be closed with its
                    // button, and the Confirmed handler turns them back on.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(popup);
                });
            }
        }

        /// <summary>
        /// Pops this page from the navigation stack. The two handlers below have the same body.
        /// </summary>
        void HandleOptOutSuccess(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void ContingencyPageSuccessfullyUpdated(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void GPSLightBarUpdatePage_SuccessfullyUpdated(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
