/*
 * Shows a passcode screen over the whole page with the server and user names, the PIN digits, the
 * PIN pad and a back arrow that can be hidden. A PasscodeViewModel does the checking, and the page
 * answers its events on the main thread: it shows popups for connection errors, failed logins and
 * expired passwords, shows a toast for a wrong passcode, and leaves the page on success or when a
 * password is about to expire. The hamburger menu gesture is turned off when the page appears and
 * turned back on only after a pass. Callers learn the result through Passed, carrying 1, or
 * through Cancelled from the back arrow.
 */
#region

using System;
using System.Threading.Tasks;
using MineVik.Data.Security;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Resources.SVG;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using MineVik.DataModel.Core.Entities;
using MineVik.Data;
using System.Linq;
using NControl.Controls;

#endregion

namespace MineVik.MineVik
{
    public class QuestionnairePasscodePage : BasePasscodePage
    {
        /// <summary>
        /// Set the first time the fingerprint check starts, so later appearances of the page don't
        /// prompt again.
        /// </summary>
        bool appeared;
		/// <summary>
		/// Controls both the back arrow's visibility and whether the hardware back button is
		/// allowed to work.
		/// </summary>
		bool back_vis;

		public event EventHandler<EventArgs> Cancelled;
		public event EventHandler<ContentEventArgs> Passed;

		public QuestionnairePasscodePage(bool vis)
        {
			this.Title = "Not Visible";
			HideNavBar = true;
			// This has to be set before SetupLayout, because the back button reads it once to set
			// IsVisible.
			back_vis = vis;
            SetupLayout();

            // The layout bindings to ServerSelection and UserSelection only resolve after this
            // model becomes the BindingContext at the end of the constructor.
            var viewModel = new PasscodeViewModel(true);
			viewModel.ServerConnectionIssue += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					var notiPopup = new NotificationPopup
					{
						Title = Strings.notification_connection_error_title,
						Message = Strings.notification_connection_error_msg,
					};

					notiPopup.Confirmed += (s, args) =>
					{
						// The background gesture is turned off while the popup shows and turned
						// back on here, so the user has to confirm to close it.
						PopupLayout.EnableBackgroundGesture = true;
						PopupLayout.DismissLayout();
					};

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(notiPopup);
				});

			};

            viewModel.InvalidUserNameOrPassword += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var notiPopup = new NotificationPopup
                    {
                        Title = Strings.pu_title_login_fail,
                        Message = Strings.msg_password_change,
                    };

                    notiPopup.Confirmed += (s, args) =>
                    {
						// Confirming logs the user out instead of dismissing the popup, and the
						// background gesture stays off.
						App.Current.Logout();
                    };

                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(notiPopup);
                });
            };
            viewModel.PasswordExpired += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if(Program.FeatureSupported(enumAppFeature.ChangePassword))
                    {
						var yesPopup = new YesNoPopup();
						yesPopup.SetMessage(Strings.msg_password_expired_change);

						yesPopup.SelectionConfirmed += async (s, args) =>
						{
							// The change page is built for the user who is signed in now and shown
							// modally over this page.
							ChangePasswordPage page = await BaseContentPage.BuildPage<ChangePasswordPage>(new object[] { global::MineVik.Data.Security.DataFactory.AuthenticatedUsername });
							page.Cancelled += (object s1, EventArgs args1) =>
							{
								PopupLayout.DismissLayout();
								App.Current.MainPage.Navigation.PopModalAsync();
							};

							page.PasswordChanged += (object s1, EventArgs args1) =>
							{
								PopupLayout.DismissLayout();
								// On success the modal and this passcode page are both popped, so
								// the user goes back past the passcode screen.
								Device.BeginInvokeOnMainThread(() =>
								{
									App.Current.MainPage.Navigation.PopModalAsync();
									Navigation.PopAsync();
								});
							};
							await App.Current.MainPage.Navigation.PushModalAsync(page);
						};

						yesPopup.SelectionCancelled += (s, args) =>
						{
							PopupLayout.DismissLayout();
						};

						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(yesPopup);
                    }
                    else
                    {
                        var notiPopup = new NotificationPopup
						{
							Title = Strings.pu_title_password_expired,
							Message = Strings.msg_password_expired,
						};

						notiPopup.Confirmed += (s, args) =>
						{
							PopupLayout.DismissLayout();
						};

						// Without the change-password feature this is just a notice, and a tap on
						// the background can close it.
						PopupLayout.EnableBackgroundGesture = true;
						PopupLayout.ShowPopup(notiPopup);
					}
				});
            };
            viewModel.PasswordExpiring += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A password that is about to expire leaves the page without raising Passed.
                    await Navigation.PopAsync();
                });
            };
            viewModel.Passed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
					// Turns the menu gesture back on after OnAppearing turned it off; other ways
					// out of the page leave it off.
					HamburgerMenu.mdp.IsGestureEnabled = true;

					OnPassed(1);
                });
            };

			viewModel.Errored += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					TextToast toast = new TextToast(Strings.passcode_incorrect);
					ToastLayout.ShowToast(toast,
					Constraint.RelativeToParent((p) =>
					{
						return (Width - toast.Width) / 2;
					}),
					Constraint.Constant((Height - toast.Height) / 4 - Device.OnPlatform(15, 25, 0)));
				});
			};

			BindingContext = viewModel;
        }

        void SetupLayout()
        {
            Image smallIcon = new Image { Source = "icon.png" };

			Label labelServer = new Label { Text = Strings.label_server, TextColor = Color.White, FontSize = 16 };
			Label labelUserName = new Label { Text = Strings.label_username, TextColor = Color.White, FontSize = 16, VerticalOptions = LayoutOptions.CenterAndExpand };

            StackLayout labelLayout = new StackLayout
            {
                Spacing = 15,
                Children =
                {
                    labelServer,
                    labelUserName,
                }
            };

            Label server = new Label { TextColor = Color.White, FontSize = 16, FontAttributes = FontAttributes.Bold };
            // The binding is made before the BindingContext exists and resolves once the view
            // model is assigned.
            server.SetBinding(Label.TextProperty, "ServerSelection");
            Label username = new Label
			{
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap
			};
            username.SetBinding(Label.TextProperty, "UserSelection");

            StackLayout labelWrapLayout = new StackLayout
            {
				Margin = new Thickness(15, 0, 0, 0),
				Spacing = 15,
				WidthRequest = 200,
				HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
						server,
                        username
                    }
            };


            StackLayout serverUserLayout = new StackLayout
			{
				Spacing = 5,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				Children =
					{
						labelLayout,
						labelWrapLayout
					}
			};

            _pin_pad.FingerprintClicked += async (sender, e) =>
            {
                // Fingerprint taps only do something on iOS; the view model is read when the tap
                // happens, not when the handler is attached.
                if (Device.OS == TargetPlatform.iOS)
                {
                    var vm = (PasscodeViewModel)BindingContext;

                    // The command runs only when the biometric check reports success; a failure or
                    // cancel changes nothing.
                    if ((await DependencyService.Get<IBiometrics>().Evaluate()).Result)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            vm.FingerprintCommand.Execute(null);
                        });
                    }
                }
            };

            // The icon, server and user rows, digits and pad stack in this order inside the base
            // layout.
            _layout.Children.Add(smallIcon);
            _layout.Children.Add(serverUserLayout);
            _layout.Children.Add(_pin_digits);
            _layout.Children.Add(_pin_pad);

			SvgImage arrowBackIcon = new SvgImage
			{
				SvgAssemblyType = typeof(ResourceLoader),
				SvgResource = typeof(ResourceLoader).Namespace + ".arrow_back.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 35,
				WidthRequest = 35,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			ViewButton backButton = new ViewButton
			{
				HeightRequest = 35,
				WidthRequest = 35,
				ShapeType = ShapeType.Circle,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(15, 10, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				View = arrowBackIcon,
				IsVisible = back_vis
			};
			// Pops the page and then raises Cancelled; nothing is raised when the page is left
			// some other way.
			backButton.Clicked += (object sender, EventArgs e) =>
			{
			    Navigation.PopAsync();
			    OnCancelled();
			};

			AbsoluteLayout absLayout = new AbsoluteLayout();
			absLayout.Children.Add(_layout, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			// Added after the main layout, so the back arrow is drawn on top of it.
			absLayout.Children.Add(backButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			this.BackgroundColor = Color.FromHex(Colors.primary);

            Content = absLayout;
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

            HamburgerMenu.mdp.IsGestureEnabled = false;

			PasscodeViewModel vm = (PasscodeViewModel)BindingContext;
           // Refreshes the server label each time the page appears.
           vm.SetServerSelection();

			if (Device.OS == TargetPlatform.Android)
			{
				DependencyService.Get<IKeyboard>().HideKeyboard();
			}
            // The biometric checks run off the main thread, and the appeared flag limits the
            // fingerprint prompt to the first appearance that qualifies.
            Task.Run(() =>
            {
                if (DependencyService.Get<IBiometrics>().IsAvailable() && Program.GetFingerprintEnabledSetting() && !appeared)
                {
                    appeared = true;
                    CheckFingerprint(vm);
                }
            });
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true uses up the press, so the hardware back button does nothing while the
			// arrow is hidden.
			return !back_vis || base.OnBackButtonPressed();
		}
		void OnPassed(object mode)
		{
			if (Passed != null)
			{
				Passed(this, new ContentEventArgs{ Content = mode });
			}
		}
		void OnCancelled()
		{
			if (Cancelled != null)
			{
				Cancelled(this, EventArgs.Empty);
			}
		}
    }
}
