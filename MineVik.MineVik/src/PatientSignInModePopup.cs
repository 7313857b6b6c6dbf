/*
 * Shows a white popup with a sign-in mode radio list and an okay button, and reports the chosen
 * mode through Confirmed. The radio list starts at 1, and its SelectedNum is also bound to a Mode
 * property on the binding context. When okay is clicked, the current SelectedNum is read and sent
 * as the event's Content, boxed as an int, so handlers must cast it back to int.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineVik.MineVik.Models;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Popups;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MineVik.MobileShared.Views;
using MineVik.Utility;

namespace MineVik.MineVik
{
    public class PatientSignInModePopup : BasePopup
    {
        /// <summary>
        /// Holds the last number read from the radio list. It is set once during layout and again
        /// on each okay click.
        /// </summary>
        private int mode;

        public event EventHandler<ContentEventArgs> Confirmed;

        public PatientSignInModePopup() {
            WidthRequest = Numbers.popup_width_size;
            BackgroundColor = Color.White;
            SetupLayout();
        }

        void SetupLayout()
        {
            var mode_label = new Label
            {
                Text = Strings.patient_signin_mode,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };

            var mode_radio_list = new SignInModeRadioList
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                SelectedNum = 1,
            };

            mode = mode_radio_list.SelectedNum;

            mode_radio_list.SetBinding(SignInModeRadioList.SelectedNumProperty, "Mode");

            var okay_btn = new Button
            {
                Text = Strings.okay_confirm,
                FontSize = 16,
                TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
                HeightRequest = Device.OnPlatform<int>(30, 40, 0),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                BorderColor = Color.Transparent
            };

            okay_btn.Clicked += (s, e) =>
            {

                // The selection is read when the button is clicked, so a change made after the
                // popup opened is the value reported.
                mode = mode_radio_list.SelectedNum;

                OnConfirmed(mode);
            };

            var button_stack = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(0, 0, Device.OnPlatform(10, 0, 0), 0),
                Orientation = StackOrientation.Horizontal,
                Children = { okay_btn},
            };

            // The right padding is 20 on iOS, 15 on Android and 0 on Windows Phone. The other
            // sides are fixed at 20, 15 and 15.
            var content = new StackLayout
            {
                Padding = new Thickness(20, 15, Device.OnPlatform(20, 15, 0), 15),
                Children = { mode_label, mode_radio_list, okay_btn }
            };

            Content = content;
        }

        /// <summary>
        /// Wraps obj in a new ContentEventArgs. If no handler is attached, nothing is raised and
        /// the value is dropped.
        /// </summary>
        protected void OnConfirmed(object obj = null)
        {
            if (Confirmed != null)
            {
                Confirmed.Invoke(this, new ContentEventArgs { Content = obj });
            }
        }
    }
}
