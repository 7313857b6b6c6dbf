/*
 * Builds a card with a bold title over a centered row of three buttons for a failed connection.
 * Each button's Clicked handler calls a private On method, which raises the matching public event
 * with the card as sender. The card does nothing else on a click, so the page that shows it must
 * subscribe to Retry, EditServer and SwitchServers to act on the user's choice.
 */
using System;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Card offering three recovery actions after a failed connection; each button raises its own
    /// event.
    /// </summary>
    public class ConnectionFailurePopup: Card
    {
        /// <summary>
        /// Each event fires once per click of its button and carries no data beyond the sender.
        /// </summary>
        public event EventHandler<EventArgs> Retry;
        public event EventHandler<EventArgs> EditServer;
        public event EventHandler<EventArgs> SwitchServers;

        public ConnectionFailurePopup()
        {
            // The three buttons (55 + 85 + 95) plus two 10-unit gaps take 255 units, which fits
            // inside this width less the side padding.
            WidthRequest = Numbers.popup_width_size;

            Label title = new Label
            {
                Text = Strings.pu_title_connection_failed,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            // The three buttons differ only in text, width and the method they call;
            // Device.OnPlatform gives a corner radius of 5 on iOS, 6 on Android and 0 on Windows
            // Phone.
            ExtendedButton retry = new ExtendedButton
            {
                Text = Strings.btn_retry,
                FontSize = 12,
                TextColor = Color.White,
                WidthRequest = 55,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                FontAttributes = FontAttributes.Bold,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex(Colors.primary)
            };
			// The handler drops the button's own sender and args, so subscribers see the card as
			// sender rather than the button.
			retry.Clicked += (sender, e) => { OnRetry(); };

            ExtendedButton edit = new ExtendedButton
            {
                Text = Strings.btn_edit_server,
                FontSize = 12,
                TextColor = Color.White,
                WidthRequest = 85,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                FontAttributes = FontAttributes.Bold,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            edit.Clicked += (sender, e) => { OnEditServer(); };

            ExtendedButton switch_servers = new ExtendedButton
            {
                Text = Strings.btn_switch_servers,
                FontSize = 12,
                TextColor = Color.White,
                WidthRequest = 95,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                FontAttributes = FontAttributes.Bold,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            switch_servers.Clicked += (sender, e) => { OnSwitchServers(); };

            StackLayout action_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10,
                Children =
                {
                    retry,
                    edit,
                    switch_servers
                }
            };

            // Device.OnPlatform sets the right padding to 20 on iOS, 10 on Android and 0 on
            // Windows Phone, while the other sides stay at 20.
            StackLayout layout = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(20, 20, Device.OnPlatform(20, 10, 0), 20),
                Children =
                {
                    title,
                    action_layout
                }
            };

            Content = layout;
        }
 
        void OnRetry()
        {
            // With no subscriber the click is dropped rather than raising a null delegate.
            if (Retry != null)
            {
                Retry(this, new EventArgs());
            }
        }

        /// <summary>
        /// Follows the same pattern as OnRetry, making a new EventArgs on each click.
        /// </summary>
        void OnEditServer()
        {
            if (EditServer != null)
            {
                EditServer(this, new EventArgs());
            }
        }

        void OnSwitchServers()
        {
            if (SwitchServers != null)
            {
                SwitchServers(this, new EventArgs());
            }
        }
    }
}
