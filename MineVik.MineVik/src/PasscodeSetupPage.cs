/*
 * Runs the screen where a user sets a new four-character passcode and then enters it again to
 * confirm it. The screen is bound to PasscodeSetupViewModel and reacts to its two events. On
 * Saved, if biometrics are available and this server's "FirstPasscode" flag is not yet set, it
 * asks once whether to enable fingerprints before showing the home page; otherwise it goes
 * straight home. On Errored, it shows a mismatch toast near the top. The layout reuses the base
 * page's digit row and pin pad, centred on the screen.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MineVik
{
	public class PasscodeSetupPage : BasePasscodePage
	{
		#region Private Variables

		private Label command;

		#endregion

		#region Constructors

		public PasscodeSetupPage()
		{
			var vm = new PasscodeSetupViewModel();

			vm.Saved += (object sender, EventArgs e) => {

				if(DependencyService.Get<IBiometrics>().IsAvailable()) {
					Data.Ocean.OceanFileCache cache = Program.GetOceanCache();
					global::MineVik.DataModel.Settings.Server server = Program.GetActiveServer();

					// The flag is stored in application scope under the server's activation key
					// plus "FirstPasscode". This makes the fingerprint question come up once per
					// server, and setting it before the popup appears means it is never asked
					// twice.
					if (!cache.GetTempData<bool>(Data.Core.FileCache.CacheScope.Application, server.ActivationKey + "FirstPasscode"))
					{
						cache.SetTempData<bool>(Data.Core.FileCache.CacheScope.Application, server.ActivationKey + "FirstPasscode", true);
						YesNoPopup yes_no_passcode = new YesNoPopup();

						yes_no_passcode.SetMessage(global::MineVik.MineVik.Resources.Strings.fingerprints_confirm);
						// Both answers save the fingerprint setting, close the popup and continue
						// to the home page, so either choice completes setup.
						yes_no_passcode.SelectionConfirmed += (s, args) =>
						{
							Program.SetFingerprintEnabledSetting(true);
							PopupLayout.DismissLayout();
							App.Current.ShowHomePage();
						};
						yes_no_passcode.SelectionCancelled += (s, args) =>
						{
							Program.SetFingerprintEnabledSetting(false);
							PopupLayout.DismissLayout();
							App.Current.ShowHomePage();
						};
						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(yes_no_passcode);
					}
					else
					{
						App.Current.ShowHomePage();
					}
				} else {
					App.Current.ShowHomePage();
				}
			};

			vm.Errored += (object sender, EventArgs e) => {
				TextToast toast = new TextToast(global::MineVik.MineVik.Resources.Strings.passcode_incorrect);
				ToastLayout.ShowToast(toast,
				                                 Constraint.RelativeToParent((RelativeLayout p) =>
				                                 { 
					// Only x is recomputed from the parent. The y position at the next argument is
					// a constant, computed once when the toast is shown: for example, height 800
					// and toast height 40 give (800 - 40) / 4 - 25 = 165 on Android, or minus 15
					// on iOS.
					return (this.Width - toast.Width) / 2;
				}),
				                                 Constraint.Constant((this.Height - toast.Height) / 4 - Device.OnPlatform(15, 25, 0))
				);
			};
			BindingContext = vm;
			SetupLayout();
		}
		#endregion

		protected override bool OnBackButtonPressed()
		{
			// Swallowing the hardware back button keeps the user on this page until a passcode is
			// saved.
			return true;
		}

		private void SetupLayout()
		{
			command = new Label()
			{
				TextColor = Xamarin.Forms.Color.White,
				FontSize = 35,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			// Directions switches from the first-entry prompt to the confirm prompt, so this one
			// label serves both passes.
			command.SetBinding(Label.TextProperty, "Directions");

			// The fingerprint key is hidden because no passcode exists yet to fall back on.
			_pin_pad.SetFingerprintVisible(false);

			_layout.Children.Add(command);  
			_layout.Children.Add(_pin_digits);
			_layout.Children.Add(_pin_pad);

			var mainLayout = new AbsoluteLayout();
			// Proportional position 0.5, 0.5 with auto size keeps the stack centred whatever its
			// measured size.
			mainLayout.Children.Add(_layout, 
			                        new Rectangle(
				0.5, 
				0.5,
				AbsoluteLayout.AutoSize, 
				AbsoluteLayout.AutoSize), 
			                        AbsoluteLayoutFlags.PositionProportional
			);

			BackgroundColor = Xamarin.Forms.Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary);
			Content = mainLayout;
		}
	}
}
