/*
 * Runs the app's passcode lock screen, built in code on top of BasePasscodePage. The constructor
 * creates a PasscodeViewModel and subscribes to its outcome events. Each handler switches to the
 * main thread and then shows a popup or toast, opens the change-password page, or calls
 * App.Current to log in or log out. SetupLayout adds rows for server and user, bound to the view
 * model's ServerSelection and UserSelection, to the inherited _layout together with _pin_digits
 * and _pin_pad. OnAppearing refreshes the server selection and starts the fingerprint check on a
 * background thread. The server picker either runs a view-model command or sends the user through
 * ServerPage and ActivationPage, and a finished activation ends in logout.
 */
using System;

using Xamarin.Forms;

using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;

using MineVik.Data.Security;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;

using System.Threading.Tasks;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
  public class PasscodePage : BasePasscodePage
  {
    /// <summary>
    /// When false, the expiring and expired events show no prompt: an expiring password goes
    /// straight to login, and an expired one has no visible effect.
    /// </summary>
    public bool PromptExpiration { get; set; }

    public PasscodePage()
    {
      PromptExpiration = true;

      // The view model becomes the BindingContext before SetupLayout runs, and later handlers cast
      // BindingContext back to PasscodeViewModel, so that assignment must stay.
      PasscodeViewModel vm = new PasscodeViewModel(true);

      vm.Passed += (sender, e) =>
      {
        // Every handler wraps its UI work in BeginInvokeOnMainThread, so the view model can raise
        // these events from any thread.
        Device.BeginInvokeOnMainThread(() =>
        {
          App.Current.DimissPasscodeAndLogin();
        });
      };  

      vm.CatchAll += (sender, e) => 
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          NotificationPopup popup = new NotificationPopup
          {
            Title = Strings.notification_connection_error_title,
            Message = Strings.login_catch_all,
          };

          popup.Confirmed += (s, args) =>
          {
            PopupLayout.DismissLayout(); 
          };

          // The general error popup can be dismissed with the background gesture, unlike the
          // connection-issue popup below.
          PopupLayout.EnableBackgroundGesture = true;
          PopupLayout.ShowPopup(popup);
        });
      };

      vm.ServerConnectionIssue += (sender, e) => 
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          NotificationPopup popup = new NotificationPopup
          {
            Title = Strings.notification_connection_error_title,
            Message = Strings.notification_connection_error_msg
          };

          popup.Confirmed += (s, args) =>
          {
            PopupLayout.EnableBackgroundGesture = true;
            PopupLayout.DismissLayout();
          };

          // The background gesture is turned off while this popup is open and turned back on only
          // when the user confirms, so the popup must be confirmed explicitly.
          PopupLayout.EnableBackgroundGesture = false;
          PopupLayout.ShowPopup(popup);
        });
      };

      vm.Errored += (sender, e) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          // Content is cast to bool, so a null or non-bool payload throws here. True logs out;
          // false shows the retry toast.
          if ((bool)e.Content)
          {
            App.Current.Logout();
            return;
          }

          TextToast toast = new TextToast(Strings.tm_invalid_passcode_try_again);

          // The x position is recomputed from the parent so the toast stays centred. The y
          // position is fixed when the toast is shown: a quarter of the free height plus a
          // platform offset (iOS 45, Android 20, others 0). For example, with Height 640 and a
          // toast 40 high on Android, y = 600 / 4 + 20 = 170.
          ToastLayout.ShowToast(toast, 
                                Constraint.RelativeToParent((RelativeLayout p) => {
                                  return (Width - toast.Width) / 2;
                                }),
                                Constraint.Constant((Height - toast.Height) / 4 + Device.OnPlatform<int>(45, 20, 0) ));  
        });
      };

      vm.InvalidUserNameOrPassword += (sender, e) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          NotificationPopup popup = new NotificationPopup
          {
            Title = Strings.pu_title_login_fail,
            Message = Strings.msg_password_change
          };

          popup.Confirmed += (s, args) =>
          {
            // The background gesture is disabled and confirming only logs out, so this popup has
            // no path that keeps the session.
            App.Current.Logout();
          };

          PopupLayout.EnableBackgroundGesture = false;
          PopupLayout.ShowPopup(popup);
        });
      };

      vm.PasswordExpiring += (sender, e) => {
        Device.BeginInvokeOnMainThread(() =>
        {
          // if expiring, goto change password if available
          if (Program.FeatureSupported(enumAppFeature.ChangePassword) && PromptExpiration)
          {
            YesNoPopup popup = new YesNoPopup();

            // TimeSpan.Days truncates toward zero, so 2 days 20 hours gives 2. Zero or a negative
            // value after the expiry moment selects the "expiring today" message.
            int daysToExpire = DataFactory.AuthenticatedEmployeePasswordExpirationDate.Subtract(Program.DateNow).Days;

            if (daysToExpire <= 0)
              popup.SetMessage(Strings.msg_password_expiring_today);
            else
              popup.SetMessage(string.Format(Strings.msg_password_expiring, daysToExpire));

            // Yes pushes a change-password page for the authenticated user. The popup stays open
            // underneath and is dismissed by the page's Cancelled or PasswordChanged handler.
            popup.SelectionConfirmed += async (s, args) =>
            {
              ChangePasswordPage passwordPage = await BuildPage<ChangePasswordPage>(DataFactory.AuthenticatedUsername);

              passwordPage.Cancelled += (s2, args2) => 
              {
                PopupLayout.DismissLayout();
                // For a password that is only expiring, cancelling the change still continues to
                // login.
                App.Current.DimissPasscodeAndLogin();
              };

              passwordPage.PasswordChanged += (s2, args2) => 
              {
                PopupLayout.DismissLayout();
                // PopModalAsync is not awaited, so the toast and login start while the page is
                // still closing.
                Navigation.PopModalAsync();

                // toast password is updated
                TextToast toast = new TextToast(Strings.tm_password_changed);

                ToastLayout.ShowToast(toast,
                                      Constraint.RelativeToParent((RelativeLayout p) =>
                                                                  {
                                                                    return (Width - toast.Width) / 2;
                                                                  }),
                                      Constraint.Constant((Height - toast.Height) / 2));

                App.Current.DimissPasscodeAndLogin();
              };

              await this.Navigation.PushModalAsync(passwordPage);
            };

            popup.SelectionCancelled += (s, args) =>
            {
              PopupLayout.DismissLayout();
              App.Current.DimissPasscodeAndLogin();
            };

            PopupLayout.EnableBackgroundGesture = false;
            PopupLayout.ShowPopup(popup);
          }
          else 
          {
            // Reached when change-password is unsupported or PromptExpiration is false; login
            // proceeds without any prompt.
            App.Current.DimissPasscodeAndLogin();
          }
        });
      };

      vm.PasswordExpired += (sender, e) => 
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          if (PromptExpiration)
          {
            if (Program.FeatureSupported(enumAppFeature.ChangePassword))
            {
              YesNoPopup popup = new YesNoPopup();

              popup.SetMessage(Strings.msg_password_expired_change);

              popup.SelectionConfirmed += async (s, args) =>
              {
                ChangePasswordPage passwordPage = await BuildPage<ChangePasswordPage>(DataFactory.AuthenticatedUsername);

                passwordPage.Cancelled += (s2, args2) => 
                {
                  PopupLayout.DismissLayout();
                  // For an expired password, cancelling closes the page and popup but does not log
                  // in, so the user stays on the passcode screen.
                  Navigation.PopModalAsync();
                };

                passwordPage.PasswordChanged += (s2, args2) => 
                {
                  // Success closes the change page, shows a confirmation toast and then proceeds
                  // to login.
                  Navigation.PopModalAsync();

                  // toast password is updated
                  TextToast toast = new TextToast(Strings.tm_password_changed);

                  ToastLayout.ShowToast(toast,
                                        Constraint.RelativeToParent((RelativeLayout p) =>
                                                                    {
                                                                      return (Width - toast.Width) / 2;
                                                                    }),
                                        Constraint.Constant((Height - toast.Height) / 2));

                  App.Current.DimissPasscodeAndLogin();
                };

                await this.Navigation.PushModalAsync(passwordPage);
              };

              popup.SelectionCancelled += (s, args) =>
              {
                // Declining only closes the popup; the user stays on the passcode screen.
                PopupLayout.DismissLayout();
              };

              PopupLayout.EnableBackgroundGesture = false;
              PopupLayout.ShowPopup(popup);
            }
            else
            {
              // Without the change-password feature, the user is only informed, and the popup can
              // also be dismissed with the background gesture.
              NotificationPopup popup = new NotificationPopup
              {
                Title = Strings.pu_title_password_expired,
                Message = Strings.msg_password_expired
              };

              popup.Confirmed += (s, args) =>
              {
                PopupLayout.DismissLayout();
              };

              PopupLayout.EnableBackgroundGesture = true;
              PopupLayout.ShowPopup(popup);  
            }
          }
        });
      };

      BindingContext = vm;

      SetupLayout();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      PasscodeViewModel vm = (PasscodeViewModel)BindingContext;

      // Runs on every appearance, so the server label reflects any change made while the page was
      // hidden.
      vm.SetServerSelection();

      if (Device.OS == TargetPlatform.Android)
      {
        DependencyService.Get<MobileShared.Interfaces.IKeyboard>().HideKeyboard();
      }

      // The biometric check runs on the thread pool so OnAppearing returns at once; it is skipped
      // while App.Sleeping is set.
      Task.Run(() =>
      {
        if (DependencyService.Get<MobileShared.Interfaces.IBiometrics>().IsAvailable() && Program.GetFingerprintEnabledSetting() && !App.Sleeping)
        {
          CheckFingerprint(vm);  
        }
      });
    }

    /// <summary>
    /// Same check as in OnAppearing but without the App.Sleeping condition; it returns the task so
    /// callers can await the check.
    /// </summary>
    public Task CheckForFingerprint()
    {
      return Task.Run(() =>
      {
        PasscodeViewModel vm = (PasscodeViewModel)BindingContext;

        if (DependencyService.Get<MobileShared.Interfaces.IBiometrics>().IsAvailable() && Program.GetFingerprintEnabledSetting())
        {
          CheckFingerprint(vm);
        }
      });
    }

    /// <summary>
    /// Returning true consumes the hardware back button, so it cannot leave the lock screen.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
      // quick way to get rid of back button on PasscodePage
      return true;
    }

    void SetupLayout()
    {
      var icon = new Xamarin.Forms.Image()
      {
				Source = "icon.png"
      };

      var serverLabel = new Xamarin.Forms.Label()
      {
				Text = Strings.label_server,
				TextColor = Color.White,
				FontSize = 16,
      };

      var userLabel = new Xamarin.Forms.Label()
      {
				Text = Strings.label_username,
				TextColor = Color.White,
				FontSize = 16,
        VerticalOptions = LayoutOptions.CenterAndExpand,
      };

			// Spacing of 15 matches buttonLayout so each label lines up with its control.
			StackLayout labelLayout = new StackLayout()
			{
				Spacing = 15,
				Children = { serverLabel, userLabel }
			};

      Label serverSelectionLabel = new Label()
      {
        TextColor = Color.White,       
        FontSize = 16,
        FontAttributes = FontAttributes.Bold
      };

      // The path is resolved against the BindingContext, the PasscodeViewModel set in the
      // constructor.
      serverSelectionLabel.SetBinding(Label.TextProperty, "ServerSelection");

      var serverButton = new global::MineVik.MobileShared.Views.DropDownPicker(serverSelectionLabel);

      serverButton.Clicked += ServerClicked;

      Label usernameSelectionLabel = new Label()
      {
        TextColor = Color.White,      
        FontSize = 16,
        FontAttributes = FontAttributes.Bold,
        LineBreakMode = LineBreakMode.TailTruncation,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };

      usernameSelectionLabel.SetBinding(Label.TextProperty, "UserSelection");

      // Tapping this button runs UserClicked, which logs out rather than switching users in place.
      var userButton = new global::MineVik.MobileShared.Views.ExtendedButton()
      {
        Text = Strings.change,
        WidthRequest = 80,
        HeightRequest = 25,
        TextColor = Color.White,
        FontSize = 16,
        BorderRadius = Device.OnPlatform<int>(5, 6, 0),
        Padding = 0,
        BackgroundColor = Color.FromHex(Colors.btn_passcode_digit_bg),
      };

      userButton.Clicked += UserClicked;

      StackLayout userLayout = new StackLayout()
      {
        Spacing = 10,
        Padding = new Thickness(10, 0, 0, 0),
        Orientation = StackOrientation.Horizontal,
        Children = { usernameSelectionLabel, userButton }
      };

      StackLayout buttonLayout = new StackLayout()
      {
				WidthRequest = 200,
				Spacing = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { serverButton, userLayout }
      };

      var layout = new StackLayout()
      {
        Spacing = 5,
        Orientation = StackOrientation.Horizontal,
        Children = { labelLayout, buttonLayout }
      };
      
      // The fingerprint button acts only on iOS. After a successful biometric evaluation,
      // FingerprintCommand runs on the main thread.
      _pin_pad.FingerprintClicked += async (sender, e) =>
      {
        if (Device.OS == TargetPlatform.iOS)
        {
          PasscodeViewModel vm = (PasscodeViewModel)BindingContext;  

          if ((await DependencyService.Get<global::MineVik.MobileShared.Interfaces.IBiometrics>().Evaluate()).Result)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              vm.FingerprintCommand.Execute(null);
            });
          }
        }
      };

      _layout.Children.Add(icon);
      _layout.Children.Add(layout);
      _layout.Children.Add(_pin_digits);
      _layout.Children.Add(_pin_pad);

      Image help = new Image()
      {
        WidthRequest = 24,
        HeightRequest = 24,
        Source = "ic_help.png",
        Margin = new Thickness(0, Device.OnPlatform<int>(20, 10, 0), 10, 0),
        VerticalOptions = LayoutOptions.Start,
        HorizontalOptions = LayoutOptions.End
      };

      help.GestureRecognizers.Add(
        new TapGestureRecognizer
        {
          Command = new Command(() =>
          {
            NavigateModalToPage(typeof(HamburgerHelpPage));
          })
        });

      AbsoluteLayout stack = new AbsoluteLayout();

      // _layout is centred at its natural size; help is added afterwards so it is drawn above
      // _layout.
      stack.Children.Add(_layout, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
      stack.Children.Add(help, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

      BackgroundColor = Color.FromHex(Colors.primary);
      Content = stack;
    }

    void ServerClicked(object sender, EventArgs args)
    {
      PasscodeViewModel pass_vm = (PasscodeViewModel)BindingContext;

      ChooseServerPopup popup = new ChooseServerPopup(false);

      popup.BindingContext = pass_vm;

      // The chosen server's ActivationKey picks the branch: "Add" opens ServerPage, a key equal to
      // Strings.default_value_activation_key opens activation, and anything else goes to
      // ServerOptionSelectedCommand.
      popup.ItemSelected += async (s, e) =>
      {
          var server = (Server)e.Content;
					
        // close current popup
        PopupLayout.DismissLayout();

					if (server.ActivationKey != "Add" && server.ActivationKey != Strings.default_value_activation_key)
          {
            pass_vm.ServerOptionSelectedCommand.Execute(server);
          }
					else if (server.ActivationKey == "Add")
					{
						ServerPage server_page = await BuildPage<ServerPage>();

						// A saved server becomes the active server, and ActivationPage is pushed
						// on top of ServerPage, which is not popped here.
						server_page.Saved += async(serv_page, es) =>
						{
							var savedServer = (Server)es.Content;
							Program.SetActiveServer(savedServer);
							ActivationPage ap = await BuildPage<ActivationPage>();
							ap.DisableCancel(true);
							// A completed activation always logs out, whichever branch opened the
							// page.
							ap.Activated += (sdr, arg) =>
							{
								App.Current.Logout();
							};

							await Navigation.PushModalAsync(ap);
						};
              
            server_page.Cancelled += async (btn_sender, es) => 
            {
              await Navigation.PopModalAsync();
            };

						await this.Navigation.PushModalAsync(server_page);
					}
					else if (server.ActivationKey == Strings.default_value_activation_key)
					{
						// The server is made active before ActivationPage is built, so the page is
						// created with this server already set.
						Program.SetActiveServer(server);

						ActivationPage ap = await BuildPage<ActivationPage>();
						ap.DisableCancel(true);
						ap.Activated += (sdr, arg) =>
						{
							App.Current.Logout();
						};

						await this.Navigation.PushModalAsync(ap); 
					}
      };

			PopupLayout.SizeChanged += popup.PageSizeChanged;

      Program.ResetOcean();
      

      PopupLayout.ShowPopup(popup);
    }

    void UserClicked(object sender, EventArgs args)
    {
      // Changing the user is done by logging out entirely.
      App.Current.Logout();
    }
  }
}
