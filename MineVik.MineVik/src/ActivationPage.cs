/*
 * Collects a device activation code, lets the user pick or add a server, and hands activation to
 * ActivationViewModel. The constructor creates the view model, subscribes to its Activated and
 * Errored events, sets it as the BindingContext and then builds the controls, so every binding
 * path in the layout resolves against that view model. Typed codes and codes scanned from a QR
 * image both go through Activate, which checks the length before it runs the view model's
 * ActivateCommand. The server drop-down opens a popup whose choice either shows the start page,
 * starts an add-server flow or only relabels the button.
 */
using System;
using System.Threading.Tasks;
using MineVik;
using MineVik.DataModel;
using MineVik.DataModel.Settings;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using MineVik.VoiceCommand;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ActivationPage : PortraitContentPage
    {
        /// <summary>
        /// When true, a plain label shows the server and the drop-down button is hidden. It is set
        /// before SetupLayout because that method reads it for IsVisible.
        /// </summary>
        private bool disable_dropdown;

        ActivationViewModel vm;
        BorderedEntry activation_entry;
        DropDownButton server_btn;
        ExtendedButton cancel_btn;

        public event EventHandler<EventArgs> Activated;
        public event EventHandler<EventArgs> Cancelled;

        /// <summary>
        /// The parameterless form keeps the server drop-down enabled.
        /// </summary>
        public ActivationPage() : this(false){}

        public ActivationPage (bool d_dropdown)
        {
            disable_dropdown = d_dropdown;

            vm = new ActivationViewModel();
            // Passes the view model's activation on to this page's own Activated event.
            vm.Activated += (sender, e) => 
            {
                OnActivated();
            };

            // The handler uses activation_entry, which SetupLayout assigns. The toast is centred
            // horizontally and set a quarter of the way down plus a per-platform offset (iOS,
            // Android, WinPhone). For example, on iOS with a page height of 800 and a toast height
            // of 40: (800 - 40) / 4 + 40 = 230.
            vm.Errored += (sender, e) => 
            {
                activation_entry.Focus();
                TextToast toast = new global::MineVik.MineVik.TextToast(global::MineVik.MineVik.Resources.Strings.invalid_activation_code_error);
                ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => { return (this.Width - toast.Width) / 2; }), Constraint.Constant((this.Height - toast.Height) / 4 + Device.OnPlatform(40, 20, 0 )));
            };

            // Set before SetupLayout so the DeviceName, ServerSelection and ActivationCode
            // bindings all resolve against vm.
            this.BindingContext = vm;
            SetupLayout();
		}

        private void SetupLayout()
        {
            var label_1 = new Label
            {
                Text = global::MineVik.MineVik.Resources.Strings.a_header_device_name,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
            };

            var label_2 = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            label_2.SetBinding(Label.TextProperty, "DeviceName");

            var account_stack = new StackLayout()
            {
                Spacing = 5,
                Children = { label_1, label_2 }
            };

            var label_3 = new Label
            {
                Text = global::MineVik.MineVik.Resources.Strings.a_header_server,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Shown only when the drop-down is disabled, the opposite of server_btn. Both are
            // bound to ServerSelection, so only one of them shows it.
            var label_s = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = disable_dropdown,
            };
            label_s.SetBinding(Label.TextProperty, "ServerSelection");

            server_btn = new DropDownButton
            {
                Text = global::MineVik.MineVik.Resources.Strings.btn_test,
                HeightRequest = 30,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
                IsVisible = !disable_dropdown,
            };
            // The binding replaces the fixed btn_test text once ServerSelection has a value.
            server_btn.SetBinding(DropDownButton.TextProperty, "ServerSelection");
            server_btn.Clicked += ServerClicked;

            var ss_stack = new StackLayout()
            {
                Spacing = 5,
                Children = { label_3, server_btn, label_s }
            };

            var label_4 = new Label
            {
                Text = global::MineVik.MineVik.Resources.Strings.a_header_activation_key,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            activation_entry = new BorderedEntry
            {
                Placeholder = "",
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Two-way, so typed text reaches vm.ActivationCode and a scanned code set on vm shows
            // up in the entry, which is the text Activate checks.
            activation_entry.SetBinding(Entry.TextProperty, "ActivationCode", BindingMode.TwoWay);

            var activation_image = new Image
            {
                Source = "qrcode.png",
                WidthRequest = 55,
                HeightRequest = 55
            };
            activation_image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Scanning happens only after camera permission is granted. The scan runs
                    // through Task.Run and its result is written to the view model.
                    if(await App.Current.CheckCameraPermission())
                    {
                        vm.ActivationCode = await Task.Run(() => {
                            return DependencyService.Get<IQrCodeScanningService>().ScanAsync();
                        });
                        // Only scans of 1 to 9 characters start activation, and Activate checks
                        // the length again. A 5-character scan reaches Activate and gets the
                        // length toast. A 12-character scan just fills the entry.
                        if (vm.ActivationCode != null && vm.ActivationCode.Length > 0 && vm.ActivationCode.Length < 10)
                        {
                            Activate();
                        }
                    }
                        
                })
            });

            var ae_stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { label_4, activation_entry }
            };

            // Puts the QR image next to the label and entry column.
            var ae_with_qr = new StackLayout()
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                Children = { ae_stack, activation_image }
            };

            var activate_btn = new ExtendedButton
            {
                Text = global::MineVik.MineVik.Resources.Strings.btn_activate,
                HeightRequest = 30,
                WidthRequest = 90,
                CornerRadius = 5,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex( global::MineVik.MineVik.Resources.Colors.primary),
            };

            activate_btn.Clicked += (sender, e) => 
            {
                Activate();
            };

            cancel_btn = new ExtendedButton
            {
                Text = global::MineVik.MineVik.Resources.Strings.btn_cancel,
                HeightRequest = 30,
                WidthRequest = 90,
                CornerRadius = 5,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex( global::MineVik.MineVik.Resources.Colors.primary),
            };

            cancel_btn.Clicked += (sender, e) => 
            {
                OnCancelled();
            };

            // The 30-unit top padding separates the buttons from the fields above.
            var btn_stack = new StackLayout()
            {
                Padding = new Thickness(0, 30, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { activate_btn, cancel_btn }
            };

            var entry_stack = new StackLayout()
            {
                Padding = 20,
                Spacing = 10,
                Children = { account_stack, ss_stack, ae_with_qr, btn_stack }
            };

            // The card margin and the outer padding both use a top inset of 25 on iOS, 5 on
            // Android and 0 elsewhere.
            var card = new Card
            {
                CornerRadius = 0,
                Margin = new Thickness(10, Device.OnPlatform(25, 5, 0), 10, 30),
                Content = entry_stack
            };

            Content = new StackLayout()
            {
                Padding = new Thickness(10, Device.OnPlatform(25, 5, 0), 10, 30),
                Children = {card}
            };
        }

        /// <summary>
        /// Runs on the main thread because it can be called from the QR command's continuation as
        /// well as from a button click. It checks activation_entry.Text, not the view model. An
        /// empty code gets the required toast, and a length outside 8 to 9 gets the length toast (7
        /// and 10 are rejected, 8 and 9 pass). Only a valid code runs the command.
        /// </summary>
        private void Activate()
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                if (string.IsNullOrEmpty(activation_entry.Text))
                {
                    global::MineVik.MineVik.TextToast toast = new global::MineVik.MineVik.TextToast(global::MineVik.MineVik.Resources.Strings.tm_activate_code_req);
                    ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => { return (this.Width - toast.Width) / 2; }), Constraint.Constant((this.Height - toast.Height) / 4 + Device.OnPlatform(40, 20, 0 )));
                }
                else if(activation_entry.Text.Length<8 || activation_entry.Text.Length > 9)
                {
                    global::MineVik.MineVik.TextToast toast = new global::MineVik.MineVik.TextToast(global::MineVik.MineVik.Resources.Strings.tm_activate_code_eight_min);
                    ToastLayout.ShowToast(toast, Constraint.RelativeToParent(p => { return (this.Width - toast.Width) / 2; }), Constraint.Constant((this.Height - toast.Height) / 4 + Device.OnPlatform(40, 20, 0 )));
                }
                else
                {
                    // Drops focus before the command runs, and Errored puts focus back on failure.
                    activation_entry.Unfocus();
                    vm.ActivateCommand.Execute(null);
                }
                    
            });
            
        }

        /// <summary>
        /// The popup shares vm as its BindingContext. Whichever server is picked becomes the active
        /// server before its ActivationKey is checked.
        /// </summary>
        private void ServerClicked(object sender, EventArgs args)
        {
            ChooseServerPopup cs = new ChooseServerPopup(false);
            cs.BindingContext = vm;

            cs.ItemSelected += async (s, e) =>
            {
                Server server = (Server)e.Content;
                Program.SetActiveServer(server);
                // A key that is neither "Add" nor the default activation-key value leads back to
                // the start page, on the main thread.
                if (server.ActivationKey != "Add" && server.ActivationKey != global::MineVik.MineVik.Resources.Strings.default_value_activation_key)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Current.ShowStartPage();
                    });
                }
                else if (server.ActivationKey == "Add")
                {
                    // For "Add", a ServerPage is pushed modally. When it is saved, the saved
                    // server becomes active and a new ActivationPage is pushed with no cancel
                    // button, and activating on that page logs out.
                    var serv_page = await BuildPage<ServerPage>();
                    serv_page.Saved += async (serv_page_sender, es) =>
                    {
                        Program.SetActiveServer((Server)es.Content);
                        var act_page = await BuildPage<ActivationPage>();
                        act_page.DisableCancel(true);
                        act_page.Activated += (sdr, arg) => 
                        {
                            App.Current.Logout();
                        };

                        await Navigation.PushModalAsync(act_page);
                    };
                    // Cancelling the server form only pops that modal.
                    serv_page.Cancelled += (btn_sender, es) => 
                    {
                        Navigation.PopModalAsync();
                    };
                    await Navigation.PushModalAsync(serv_page);
                }
                else if (server.ActivationKey == global::MineVik.MineVik.Resources.Strings.default_value_activation_key)
                {
                    // A server whose key is still the default value only changes the button text
                    // here. The ServerSelection binding can still set it again later.
                    server_btn.Text = server.Name;
                }

                // The popup is closed for every choice. In the "Add" case this happens after the
                // ServerPage has been pushed.
                PopupLayout.DismissLayout();
            };

            // Keeps the popup's size in step with the popup layout.
            PopupLayout.SizeChanged += cs.PageSizeChanged;
            PopupLayout.ShowPopup(cs);
        }

        /// <summary>
        /// Needs SetupLayout to have run, which the constructor does, because cancel_btn is
        /// assigned there.
        /// </summary>
        public void DisableCancel(bool dis)
        {
            cancel_btn.IsVisible = !dis;
        }

        protected override bool OnBackButtonPressed()
        {
            // While the cancel button is hidden, returning true consumes the hardware back press,
            // so the page can't be left without activating.
            return (cancel_btn.IsVisible) ? base.OnBackButtonPressed() : true;
        }

        protected virtual void OnActivated()
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler unsubscribes in between.
            EventHandler<EventArgs> handler = Activated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnCancelled()
        {
            // Same local-copy pattern as OnActivated, and it is raised only by the cancel button.
            EventHandler<EventArgs> handler = Cancelled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
