/*
 * Builds a help screen in code whose labels pull build, device, server and contact details from a
 * HamburgerHelpViewModel set as the binding context. Tapping the icon four times within one second
 * reveals a hidden row of logging controls that toggle, email or clear the trace log. The guide
 * button runs a view model command, and the resulting FileDownloaded event either opens a
 * previewer page or shows an error popup. The exit button and the back-button handling both depend
 * on whether the page currently sits on a modal stack.
 */
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    /// <summary>
    /// Every view is built in the constructor, so the only state that outlives it is the fields
    /// below, which the tap gesture and OnAppearing change later.
    /// </summary>
    public class HamburgerHelpPage : BaseContentPage
    {
        /// <summary>
        /// Its initial visibility comes from Program.LoggingVisible, and the fourth quick icon tap
        /// sets it true; no code here hides it again.
        /// </summary>
        private Xamarin.Forms.StackLayout logging_layout;

        /// <summary>
        /// Taps counted inside the current one-second window; a background task resets it to 0 when
        /// the window ends.
        /// </summary>
        private int tap_count;
        /// <summary>
        /// True while a one-second counting window is open, so that only the first tap in a burst
        /// starts the reset task.
        /// </summary>
        private bool count_started;
        /// <summary>
        /// Kept as a field because OnAppearing reveals it when the page is shown modally.
        /// </summary>
        private ExtendedButton exit_page_btn;

        public HamburgerHelpPage()
        {
            Title = MineVik.Resources.Strings.title_help;

            // Created before any view so that the event handler, button handlers and tap commands
            // below can all capture the same instance.
            var vm = new HamburgerHelpViewModel();
            // The event may be raised from a background thread, so all UI work is marshalled onto
            // the main thread before popups or navigation are touched.
            vm.FileDownloaded += (sender, e) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The `as` cast gives null when Content is not a string, so a non-string
                    // payload and an empty string both end up in the error popup branch.
                    var content = e.Content as string;
                    if (string.IsNullOrEmpty(content))
                    {
                        var popup = new NotificationPopup
                        {
                            Title = MineVik.Resources.Strings.pu_title_notice,
                            Message = MineVik.Resources.Strings.pu_message_error_download_guide
                        };
                        // Confirming only dismisses the popup layout; the user stays on this page.
                        popup.Confirmed += (sender2, e2) =>
                        {
                            PopupLayout.DismissLayout();
                        };
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.ShowPopup(popup);
                    }
                    else
                    {
                        // The downloaded text is handed to FilePreviewerPage as the single element
                        // of its argument array.
                        NavigateToPage(this.Navigation, typeof(FilePreviewerPage), new[] { content });
                    }
                });
            };
            // Every SetBinding path below is a property name on this view model; a misspelt path
            // does not throw in Xamarin.Forms, the label simply stays blank.
            BindingContext = vm;

            var icon_image = new Image
            {
                Source = "icon.png",
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };
            // Hidden unlock gesture: four taps inside one second make the logging row visible and
            // record that in Program.LoggingVisible.
            icon_image.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Once the row is showing, further taps do nothing, so no new reset tasks are
                    // started.
                    if(logging_layout.IsVisible)
                        return;

                    // The first tap opens the window. For example, taps at 0, 0.3, 0.6 and 0.9
                    // seconds reach 4 and reveal the row; if the fourth tap came at 1.1 seconds,
                    // the reset at 1.0 would have set the count back to 0 and that tap would open
                    // a new window with a count of 1.
                    if (!count_started)
                    {
                        count_started = true;
                        // The reset runs on a thread-pool thread after the delay, while the
                        // counter is incremented on the UI thread.
                        Task.Run(async () =>
                        {
                            await Task.Delay(1000);
                            tap_count = 0;
                            count_started = false;
                        });
                    }

                    tap_count++;
                    // The check is an exact match on 4, so the reveal fires once per window; later
                    // taps return early at the visibility check above.
                    if (tap_count == 4)
                        logging_layout.IsVisible = Program.LoggingVisible = true;
                })
            });

            var start_minevik = new Label
            {
                Text = MineVik.Resources.Strings.start_minevik,
                TextColor = Color.Black,
                FontSize = 32,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The label reflects the global Program.LoggingEnabled flag as it was when the page
            // was built. Device.OnPlatform takes iOS, Android and Windows Phone values in that
            // order, so the corner radius is 5, 6 or 0.
            var logging_enabled = new ExtendedButton
            {
                Text = Program.LoggingEnabled ? "Logging: On" : "Logging: Off",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                WidthRequest = 110,
                BorderRadius = Xamarin.Forms.Device.OnPlatform<int>(5,6,0),
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            // Flips the global flag, then rewrites the label from the new value so the text and
            // the flag cannot drift apart.
            logging_enabled.Clicked += (sender, e) =>
            {
                Program.LoggingEnabled = !Program.LoggingEnabled;
                logging_enabled.Text = Program.LoggingEnabled ? "Logging: On" : "Logging: Off";
            };

            var email_log = new ExtendedButton
            {
                Text = "Email Log",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                WidthRequest = 80,
                BorderRadius = Xamarin.Forms.Device.OnPlatform<int>(5, 6, 0),
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            // Sends the trace log file as an email attachment, falling back to a toast when there
            // is no log path or the device cannot send mail.
            email_log.Clicked += (sender, e) =>
            {
                var path = Trace.LogFilePath();
                // A null or empty path from Trace.LogFilePath is reported as an empty log, and no
                // email is attempted.
                if (!string.IsNullOrEmpty(path))
                {
                    var attachmentList = new List<string>();
                    attachmentList.Add(path);

                    // The platform email service is resolved through DependencyService for the
                    // CanSend check and then resolved again to open the draft.
                    if (DependencyService.Get<IEmailService>().CanSend)
                    {
                        // Subject "DoMo Log", an empty body, the support address from the view
                        // model as recipient, and the log file as the only attachment.
                        DependencyService.Get<IEmailService>().ShowDraft("DoMo Log", "" , false, vm.Email, attachmentList);
                    }
                    else
                    {
                        var toast = new TextToast("Setup an email account on your device");
                        // The constraints centre the toast using the page's own Width and Height
                        // rather than the parent p, e.g. a 360-wide page and a 200-wide toast give
                        // x = (360 - 200) / 2 = 80.
                        ToastLayout.ShowToast(toast, Xamarin.Forms.Constraint.RelativeToParent(p => (Width - toast.Width) / 2),
                        Xamarin.Forms.Constraint.RelativeToParent(p => (Height - toast.Height) / 2));
                    }
                }
                else
                {
                    var toast = new TextToast("Log file empty");
                    ToastLayout.ShowToast(toast, Xamarin.Forms.Constraint.RelativeToParent(p => (Width - toast.Width) / 2),
                    Xamarin.Forms.Constraint.RelativeToParent(p => (Height - toast.Height) / 2));
                }
            };

            var clear_log = new ExtendedButton
            {
                Text = "Clear Log",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                WidthRequest = 80,
                BorderRadius = Xamarin.Forms.Device.OnPlatform<int>(5, 6, 0),
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            // The log is cleared and the confirmation toast is shown unconditionally; the code
            // does not check whether a log file existed.
            clear_log.Clicked += (sender, e) =>
            {
                Trace.ClearLogFile();
                var toast = new TextToast("Log file cleared");
                ToastLayout.ShowToast(toast, Xamarin.Forms.Constraint.RelativeToParent(p => (Width - toast.Width) / 2),
                Xamarin.Forms.Constraint.RelativeToParent(p => (Height - toast.Height) / 2));
            };

            // Hidden by default; OnAppearing shows it only when the modal stack is not empty,
            // because popping a modal is its only action.
            exit_page_btn = new ExtendedButton
            {
                Image = "ic_keyboard_backspace.png",
                WidthRequest = 56,
                HeightRequest = 56,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Start,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
            };
            exit_page_btn.Clicked += (sender, e) =>
            {
                Navigation.PopModalAsync();
            };

            // Holds all three logging buttons so that the single IsVisible flag, set by the icon
            // tap gesture, shows or hides them together.
            logging_layout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    logging_enabled, email_log, clear_log
                },
                IsVisible = Program.LoggingVisible
            };

            var build_date_header = new Label
            {
                Text = MineVik.Resources.Strings.build_date,
                TextColor = Color.Black,
            };
            var build_date = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            // Each info row pairs a localized header with a bold value label bound by property
            // name to the view model; the rows differ only in resource string and binding path.
            build_date.SetBinding(Label.TextProperty, "BuildDate", BindingMode.Default);
            var build_date_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(0,10,0,0),
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    build_date_header,
                    build_date
                }
            };

            var build_version_header = new Label
            {
                Text = MineVik.Resources.Strings.build_version,
                TextColor = Color.Black,
            };
            var build_version_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            build_version_value.SetBinding(Label.TextProperty, "BuildVersion", BindingMode.Default);
            var build_version_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    build_version_header,
                    build_version_value
                }
            };

            var device_name_header = new Label
            {
                Text = MineVik.Resources.Strings.device_name,
                TextColor = Color.Black,
            };
            var device_name_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            device_name_value.SetBinding(Label.TextProperty, "DeviceName", BindingMode.Default);
            var device_name_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    device_name_header,
                    device_name_value
                }
            };

            var device_os_header = new Label
            {
                Text = MineVik.Resources.Strings.device_os,
                TextColor = Color.Black,
            };
            var device_os_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            device_os_value.SetBinding(Label.TextProperty, "DeviceOS", BindingMode.Default);
            var device_os_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    device_os_header,
                    device_os_value
                }
            };

            var ocean_server_header = new Label
            {
                Text = MineVik.Resources.Strings.ocean_server,
                TextColor = Color.Black,
            };
            var ocean_server_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            ocean_server_value.SetBinding(Label.TextProperty, "OceanServer", BindingMode.Default);
            var ocean_server_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    ocean_server_header,
                    ocean_server_value
                }
            };

            var ocean_version_header = new Label
            {
                Text = MineVik.Resources.Strings.ocean_version,
                TextColor = Color.Black,
            };
            var ocean_version_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            ocean_version_value.SetBinding(Label.TextProperty, "OceanVersion", BindingMode.Default);
            var ocean_version_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    ocean_version_header,
                    ocean_version_value
                }
            };

            var activation_key_header = new Label
            {
                Text = MineVik.Resources.Strings.entry_header_activation_num,
                TextColor = Color.Black,
            };
            var activation_key_value = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            activation_key_value.SetBinding(Label.TextProperty, "ActivationKey", BindingMode.Default);
            var activation_key_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    activation_key_header,
                    activation_key_value
                }
            };

            // The device_os text assigned here is only an initial value; the DeviceIPInfo binding
            // replaces it once the context supplies that property.
            var device_ip_info_text = new Label
            {
                Text = MineVik.Resources.Strings.device_os,
                TextColor = Color.Black
            };
            device_ip_info_text.SetBinding(Label.TextProperty, "DeviceIPInfo", BindingMode.Default);
            // Both IP labels bind IsVisible to the same DisplayIPInfo flag, so the view model
            // shows or hides them as a pair.
            device_ip_info_text.SetBinding(Label.IsVisibleProperty, "DisplayIPInfo", BindingMode.Default);
            var ocean_ip_info_text = new Label
            {
                Text = MineVik.Resources.Strings.device_os,
                TextColor = Color.Black
            };
            ocean_ip_info_text.SetBinding(Label.TextProperty, "OceanIPInfo", BindingMode.Default);
            ocean_ip_info_text.SetBinding(Label.IsVisibleProperty, "DisplayIPInfo", BindingMode.Default);

            var feedback_text = new Label
            {
                Text = MineVik.Resources.Strings.feedback,
                TextColor = Color.Black,
            };

            var company_number_one = new Label
            {
                TextColor = Color.FromHex("#359de5"),
                FontAttributes = FontAttributes.Bold
            };
            // The number's text comes from the view model, and the tap handler below reads it back
            // from the label when it dials.
            company_number_one.SetBinding(Label.TextProperty, "CompanyNumberOne", BindingMode.Default);
            var callTextOne = new Label
            {
                Text = MineVik.Resources.Strings.us_and_canada,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            var text_layout_one = new Xamarin.Forms.StackLayout
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Children =
                {
                    company_number_one,
                    callTextOne
                }
            };
            // The gesture sits on the whole row, so tapping either the number or the region text
            // after it dials the number.
            text_layout_one.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The label's current bound text is passed as the command parameter, so the
                    // dialled number is always the one on screen.
                    vm.CallCommand.Execute(company_number_one.Text);
                })
            });

            var company_number_two = new Label
            {
                TextColor = Color.FromHex("#359de5"),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand
            };
            company_number_two.SetBinding(Label.TextProperty, "CompanyNumberTwo", BindingMode.Default);
            company_number_two.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Same pattern as the first number: the displayed text becomes the CallCommand
                    // parameter.
                    vm.CallCommand.Execute(company_number_two.Text);
                })
            });

            var email = new Label
            {
                TextColor = Color.FromHex("#359de5"),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand
            };
            email.SetBinding(Label.TextProperty, "Email", BindingMode.Default);
            email.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // No parameter is passed; the view model composes the email itself, presumably
                    // from its own Email property.
                    vm.EmailCommand.Execute(null);
                })
            });

            var contact_layout = new Xamarin.Forms.StackLayout
            {
                Spacing = 5,
                Children =
                {
                    feedback_text,
                    text_layout_one,
                    company_number_two,
                    email
                }
            };

            var download_guide_button = new ExtendedButton
            {
                Text = MineVik.Resources.Strings.users_guide,
                HeightRequest = 30,
                WidthRequest = 130,
                BorderRadius = Xamarin.Forms.Device.OnPlatform<int>(5, 6, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            // The download result does not come back through this button; it arrives through the
            // FileDownloaded handler registered at the top of the constructor.
            download_guide_button.Command = vm.DownloadGuideCommand;

            var guide_layout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Children =
                {
                    download_guide_button
                }
            };

            var disclaimer_text = new Label
            {
                Text = MineVik.Resources.Strings.disclaimer_title + ": " + MineVik.Resources.Strings.disclaimer,
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            var help_text = new Label
            {
                Text = MineVik.Resources.Strings.app_help_warning,
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            var copyright = new Label
            {
                Text = MineVik.Resources.Strings.copyright,
                FontSize = 12,
                TextColor = Color.Black,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };

			// Both children get proportional bounds (0, 0, 1, 1) with all flags proportional, so
			// each fills the whole absolute layout and they overlap. The icon is added second and
			// is drawn above the exit button.
			AbsoluteLayout absoluteLayout = new AbsoluteLayout();
			absoluteLayout.Children.Add(exit_page_btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			absoluteLayout.Children.Add(icon_image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// ActivityIndicator is a member of BaseContentPage; the scrollable body is placed
			// inside it, so that member, not the scroll view, becomes the page's Content. The
			// margin follows the same iOS, Android, Windows Phone order: 20, 10 or 0.
			ActivityIndicator.Content = new ScrollView
            {
                Content = new Xamarin.Forms.StackLayout
                {
                    Margin = Xamarin.Forms.Device.OnPlatform(20, 10, 0),
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                    Children =
                    {
                        absoluteLayout,
                        start_minevik,
                        logging_layout,
                        build_date_layout,
                        build_version_layout,
                        device_name_layout,
                        device_os_layout,
                        ocean_server_layout,
                        ocean_version_layout,
                        activation_key_layout,
                        device_ip_info_text,
                        ocean_ip_info_text,
                        guide_layout,
                        contact_layout,
                        disclaimer_text,
                        help_text,
                        copyright
                    }
                }
            };

            // FillAndExpand lets the wrapper take the full page height so that the scroll view
            // inside it can scroll.
            ActivityIndicator.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            Content = ActivityIndicator;
        }

        /// <summary>
        /// The exit button is revealed once any modal page is on the stack; it is never hidden
        /// again here, so it stays visible for the life of this page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(this.Navigation.ModalStack.Count > 0)
            {
                exit_page_btn.IsVisible = true;
            }
        }

        /// <summary>
        /// Back navigation is routed by presentation mode. When nothing is modal, a fresh HomePage
        /// is inserted ahead of the current root and the stack is popped to it. When a modal is
        /// open, only that modal is popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.Navigation.ModalStack.Count == 0)
            {
                // The insertion must happen before PopToRootAsync; otherwise the pop would land on
                // the old root instead of the new HomePage.
                Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
                this.Navigation.PopToRootAsync();
            }
            else
            {
                // The returned task is not awaited, so the method returns before the modal
                // finishes closing.
                Navigation.PopModalAsync();
            }

            // Returning true marks the press as handled and suppresses the platform's default back
            // behaviour, so only the navigation chosen above takes place.
            return true;
        }
    }
}
