/*
 * Builds the sign-in screen and reacts to the outcome of each login attempt. SetupLayout creates
 * the server picker, the username and password entries and the sign-in button, and binds them to a
 * LoginViewModel. The constructor then subscribes to that view model's events: success, generic
 * failure, connection failure, bad credentials, and an expiring or expired password. It answers
 * each with a popup, a toast or modal navigation, always posted to the main thread.
 * SubmitLoginInfo and ServerClicked are the user-driven entry points, and LoggedIn is where every
 * successful path leads, ending at the home page or at passcode setup.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Popups;
using MineVik.Data.Security;
using MineVik.MineVik.Interfaces;
using MineVik.Utility;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
    public class LoginPage : PortraitContentPage
    {
        /// <summary>
        /// The controls are kept as fields so that event handlers can move focus between the
        /// entries and SubmitLoginInfo can read their text.
        /// </summary>
        ExtendedButton signin_btn;
        BaseEntry user_entry;
        ExtendedEntry pass_entry;

        public LoginPage(ILoginManager ilm)
        {
            // SetupLayout must run first because the Errored handler below calls
            // pass_entry.Focus(), and pass_entry is assigned only inside SetupLayout.
            SetupLayout();

            LoginViewModel login_vm = new LoginViewModel();

            login_vm.LoggedIn += (object sender, ContentEventArgs e) => 
            {
                // The view model reports through e.Content whether a passcode already exists. A
                // Content that is not a boxed bool makes this unboxing cast throw.
                bool passcodeExists = (bool)e.Content;

                App.Current.Properties["IsLoggedIn"] = true;

                LoggedIn(passcodeExists);
            };

            // This popup turns the background gesture on, so it can be dismissed without pressing
            // confirm. The ServerConnectionIssue popup below turns the gesture off and turns it
            // back on only when confirmed.
            login_vm.CatchAll += (sender, e) =>
            {
                // View model events may be raised from a background task, so every UI change is
                // posted to the main thread.
                Device.BeginInvokeOnMainThread(() => 
                {
                    NotificationPopup message = new NotificationPopup()
                    {
                        Title = Strings.notification_connection_error_title,
                        Message = Strings.login_catch_all
                    };

                    message.Confirmed += (s, args) =>
                    {
                        PopupLayout.DismissLayout();
                    };

                    PopupLayout.EnableBackgroundGesture = true;
                    PopupLayout.ShowPopup(message);
                });
            };

            login_vm.ServerConnectionIssue += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NotificationPopup message = new NotificationPopup()
                    {
                        Title = Strings.notification_connection_error_title,
                        Message = Strings.notification_connection_error_msg
                    };

                    message.Confirmed += (s, args) =>
                    {
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.DismissLayout();
                    };

                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(message);
                });
            };

            login_vm.Errored += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TextToast toast = new TextToast(Strings.LoginInvalidUserNameOrPassword);

                    // The toast is centred. X is recomputed from the page Width at each layout,
                    // while Y is a constant taken once when this line runs. For example, Height
                    // 600 and a toast Height of 40 give Y = 280.
                    ToastLayout.ShowToast(toast,
                                          Constraint.RelativeToParent((RelativeLayout p) => { return (Width - toast.Width) / 2; }),
                                          Constraint.Constant((Height - toast.Height) / 2));
                    
                    // Focus returns to the password box so the user can retype the password
                    // straight away.
                    pass_entry.Focus();
                });
            };

            login_vm.PasswordExpiring += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // If changing passwords is not supported, this handler shows nothing and does
                    // not call LoggedIn.
                    if (Program.FeatureSupported(enumAppFeature.ChangePassword))
                    {
                        YesNoPopup np = new YesNoPopup();
                        // Days is the whole-day part of the TimeSpan, truncated toward zero. 2.7
                        // days left gives 2, and 0.5 days or an already-passed date gives 0 or
                        // less, which selects the "today" message.
                        int daysToGo = DataFactory.AuthenticatedEmployeePasswordExpirationDate.Subtract(Program.DateNow).Days;
                        if (daysToGo <= 0)
                            np.SetMessage(Strings.msg_password_expiring_today);
                        else
                            np.SetMessage(String.Format(Strings.msg_password_expiring, daysToGo));
                        // Every exit from the expiring-password prompt continues the login:
                        // cancelling the popup, cancelling the change page, or changing the
                        // password all end in LoggedIn.
                        np.SelectionConfirmed += async (s, args) =>
                        {
                            ChangePasswordPage page = await BuildPage<ChangePasswordPage>(DataFactory.AuthenticatedUsername);
                            page.Cancelled += (s2, args2) =>
                            {
                                PopupLayout.DismissLayout();
                                Navigation.PopModalAsync();
                                // The passcode state is queried again from Program rather than
                                // taken from the original LoggedIn event.
                                LoggedIn(Program.PasscodeExists());
                            };
                            page.PasswordChanged += (s2, args2) =>
                            {
                                PopupLayout.DismissLayout();
                                Navigation.PopModalAsync();
                                TextToast toast = new TextToast(Strings.tm_password_changed);

                                ToastLayout.ShowToast(toast,
                                                      Constraint.RelativeToParent((RelativeLayout p) => { return (Width - toast.Width) / 2; }),
                                                      Constraint.Constant((Height - toast.Height) / 2));
                                LoggedIn(Program.PasscodeExists());
                            };
                            await Navigation.PushModalAsync(page);
                        };
                        // Declining the change goes straight on to LoggedIn, which replaces this
                        // popup with either navigation or the passcode prompt.
                        np.SelectionCancelled += (object s, EventArgs args) => LoggedIn(Program.PasscodeExists());
                        PopupLayout.EnableBackgroundGesture = false;
                        PopupLayout.ShowPopup(np);
                    }
                });
            };

            // Unlike the expiring case, an expired password only lets the login continue after a
            // successful change.
            login_vm.PasswordExpired += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Program.FeatureSupported(enumAppFeature.ChangePassword))
                    {
                        YesNoPopup np = new YesNoPopup();
                        np.SetMessage(Strings.msg_password_expired_change);
                        np.SelectionConfirmed += async (s, args) =>
                        {
                            ChangePasswordPage page = await BuildPage<ChangePasswordPage>(DataFactory.AuthenticatedUsername);
                            page.Cancelled += (s2, args2) =>
                            {
                                PopupLayout.DismissLayout();
                                // Cancelling the change page closes it and leaves the user on the
                                // login page, without calling LoggedIn.
                                Navigation.PopModalAsync();
                            };
                            page.PasswordChanged += (s2, args2) =>
                            {
                                PopupLayout.DismissLayout();
                                Navigation.PopModalAsync();
                                TextToast toast = new TextToast(Strings.tm_password_changed);

                                ToastLayout.ShowToast(toast,
                                                      Constraint.RelativeToParent((RelativeLayout p) => { return (Width - toast.Width) / 2; }),
                                                      Constraint.Constant((Height - toast.Height) / 2));
                                LoggedIn(Program.PasscodeExists());
                            };
                            await Navigation.PushModalAsync(page);
                        };
                        // Declining only closes the popup, so the user stays on the login page.
                        np.SelectionCancelled += (s, args) => PopupLayout.DismissLayout();
                        PopupLayout.EnableBackgroundGesture = false;
                        PopupLayout.ShowPopup(np);
                    }
                    else
                    {
                        // Without the change-password feature, the user is only told that the
                        // password has expired and stays on the login page.
                        NotificationPopup np = new NotificationPopup()
                        {
                            Title = Strings.pu_title_password_expired,
                            Message = Strings.msg_password_expired
                        };
                        np.Confirmed += (s, args) =>
                        {
                            PopupLayout.DismissLayout();
                        };
                        PopupLayout.EnableBackgroundGesture = true;
                        PopupLayout.ShowPopup(np);

                    }
                });
            };

            // BindingContext is assigned after all handlers are attached. The bindings created in
            // SetupLayout resolve against this view model from this point on.
            BindingContext = login_vm;

            SetupToast();
        }

        /// <summary>
        /// Stacks the logo, the server row, the two entries and the button in a column 250 units
        /// wide. That column is centred in a RelativeLayout, which sits inside a ScrollView so the
        /// form can still be reached when the page is shorter than the column.
        /// </summary>
        void SetupLayout()
        {
            Image iv_login_logo = new Image
            {
                Source = "icon_128.png"
            };

            Label label_server = new Label
            {
                Text = Strings.label_server,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };

            Label picker_label = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };

            // The label shows the view model's ServerSelection, and OnAppearing refreshes it by
            // calling SetServerSelection.
            picker_label.SetBinding(Label.TextProperty, "ServerSelection");

            DropDownPicker server_picker = new DropDownPicker(picker_label);

            // Tapping the picker opens ChooseServerPopup through ServerClicked, not a native
            // picker.
            server_picker.Clicked += ServerClicked;

            StackLayout server_selection = new StackLayout()
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal
            };

            server_selection.Children.Add(label_server);
            server_selection.Children.Add(server_picker);

            user_entry = new ExtendedEntry()
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Strings.ph_user_entry,
                PlaceholderTextColor = Color.FromHex(Colors.ph_white_trans),
                ReturnType = ReturnType.Next
            };

            // The two-way binding lets SubmitLoginInfo's command work from the view model's
            // UserEntry while the field still shows any value the view model sets.
            user_entry.SetBinding<LoginViewModel>(Entry.TextProperty, vm => vm.UserEntry, BindingMode.TwoWay);

            // The Next key on the username moves focus to the password rather than submitting.
            user_entry.Completed += (s, e) =>
            {
                pass_entry.Focus();
            };

            LoginEntry user = new LoginEntry("ic_perm_identity.png", user_entry);

            pass_entry = new ExtendedEntry()
            {
                TextColor = Color.White,
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Strings.ph_pass_entry,
                PlaceholderTextColor = Color.FromHex(Colors.ph_white_trans),
                ReturnType = ReturnType.Go
           };

            pass_entry.SetBinding<LoginViewModel>(Entry.TextProperty, vm => vm.PassEntry, BindingMode.TwoWay);

            // The Go key on the password and the sign-in button both lead to SubmitLoginInfo, so
            // both share one validation path.
            pass_entry.Completed += SubmitLoginInfo;

            LoginEntry pass = new LoginEntry("ic_lock_outline.png", pass_entry);


            signin_btn = new ExtendedButton()
            {
                Text = Strings.btn_signin,
                TextColor = Color.White,
                FontSize = 20,
                BackgroundColor = Color.Transparent,
                BorderRadius = 0,
                BorderWidth = Device.OnPlatform<int>(2, 8, 0),
                BorderColor = Color.White
            };

            signin_btn.Clicked += SubmitLoginInfo;

            StackLayout layout = new StackLayout()
            {
                WidthRequest = 250,
                Spacing = Device.OnPlatform<int>(15, 10, 0),
                Children =  
                {
                    iv_login_logo,
                    server_selection,
                    user,
                    pass,
                    signin_btn
                }
            };

            RelativeLayout r_layout = new RelativeLayout();
            // Each origin is half the parent's size minus half the column's size. For example, a
            // parent 400 wide and a column 250 wide give X = 200 - 125 = 75.
            r_layout.Children.Add(layout,
                                  Constraint.RelativeToParent((RelativeLayout p) => { return (p.Width / 2) - (layout.Width / 2); }),
                                  Constraint.RelativeToParent((RelativeLayout p) => { return (p.Height / 2) - (layout.Height / 2); }));
            Utilities.UpdateConstraints(r_layout, layout);
            BackgroundColor = Color.FromHex(Colors.primary);
            Content = new ScrollView()
            {
                Content = r_layout
            };
        }

        /// <summary>
        /// Posted to the main thread because it can be called both from view model events and from
        /// popup and page handlers.
        /// </summary>
        void LoggedIn(bool passcodeExists)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (passcodeExists)
                {
                    // With a passcode already set, the stored password is updated before the home
                    // page replaces the login screen.
                    Program.UpdatePasswordStoredWithPasscodeIfNecessary();
                    App.Current.ShowHomePage();
                }
                else
                {
                    // The message text is the localized prompt with the signed-in username
                    // appended directly, with no separator added here.
                    NotificationPopup message = new NotificationPopup()
                    {
                        Title = Strings.pu_title_passcode,
                        Message = Strings.msg_passcode + DataFactory.AuthenticatedUsername
                    };

                    message.Confirmed += (s, args) =>
                    {
                        App.Current.ShowPasscodeSetupPage();
                    };

                    // The background gesture is off, so confirming is the only way past this
                    // prompt to the passcode setup page.
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(message);
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Focus is put on the username each time the page appears, including when returning
            // from a modal page.
            user_entry.Focus();

            (BindingContext as LoginViewModel).SetServerSelection ();
        }

        void SubmitLoginInfo(object sender, EventArgs e) 
        {
            // IsNullOrEmpty rejects only null or empty text. Whitespace-only input passes and is
            // sent to the view model.
            if (string.IsNullOrEmpty(user_entry.Text) || string.IsNullOrEmpty(pass_entry.Text))
            {
                TextToast toast = new TextToast(Strings.LoginUsernamePasswordMissing);

                ToastLayout.ShowToast(toast,
                                      Constraint.RelativeToParent((RelativeLayout p) => { return (Width - toast.Width) / 2; }),
                                      Constraint.Constant((Height - toast.Height) / 2));
            }
            else
                (BindingContext as LoginViewModel).CheckLoginCommand.Execute(e);
        }

        void ServerClicked(object sender, EventArgs args) 
        {
            var login_vm = (BindingContext as LoginViewModel);
            ChooseServerPopup p = new ChooseServerPopup(false);

            // Both entries lose focus before the server popup is shown over them.
            user_entry.Unfocus();
            pass_entry.Unfocus();

            // The popup shares the login view model, so its list and the page's ServerSelection
            // label read from the same object.
            p.BindingContext = login_vm;
            p.ItemSelected += async (s, e) =>
            {
                Server server = e.Content as Server;
                PopupLayout.DismissLayout();
                // A server whose ActivationKey is "Add" stands for a new server, and one with the
                // default activation key has not been activated yet. Every other server is passed
                // to the view model's selection command.
                if (server.ActivationKey != "Add" && server.ActivationKey != Strings.default_value_activation_key)
                    login_vm.ServerOptionSelectedCommand.Execute(server);
                else
                {
                    if (server.ActivationKey == "Add")
                    {
                        ServerPage serv_page = await BuildPage<ServerPage>();
                        serv_page.Saved += async (obj, es) =>
                        {
                            // The saved server becomes the active one before the ActivationPage is
                            // built for it.
                            Program.SetActiveServer((Server)es.Content);
                            ActivationPage ap = await BuildPage<ActivationPage>();
                            ap.DisableCancel(true);
                            ap.Activated += (sdr, arg) =>
                            {
                                // Once activation succeeds, App.Current.Logout is called.
                                App.Current.Logout();
                            };
                            await Navigation.PushModalAsync(ap);
                        };

                        // Cancelling the new-server page only pops it, and the login page stays as
                        // it was.
                        serv_page.Cancelled += async (btn_sender, es) => await Navigation.PopModalAsync();

                        await Navigation.PushModalAsync(serv_page);
                    }
                    else
                    if (server.ActivationKey == Strings.default_value_activation_key)
                    {
                        // A server that has not been activated yet is made active and goes
                        // straight to activation, skipping the ServerPage.
                        Program.SetActiveServer(server);
                        ActivationPage ap = await BuildPage<ActivationPage>();
                        ap.DisableCancel(true);
                        ap.Activated += (sdr, arg) =>
                        {
                            App.Current.Logout();
                        };
                        await Navigation.PushModalAsync(ap);
                    }
                }
            };

            // The popup's PageSizeChanged handler is attached to PopupLayout.SizeChanged before
            // the popup is shown.
            PopupLayout.SizeChanged += p.PageSizeChanged;

            Program.ResetOcean();
            PopupLayout.ShowPopup(p);
        }
    }
}
