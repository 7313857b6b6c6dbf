/*
 * Base page for passcode entry that builds a pin pad, a digit row and a layout, shrinking all
 * three on 320x480 screens. On Android, each resume starts a background fingerprint loop when
 * biometrics are available and enabled. The loop evaluates once a second, shows a toast for most
 * failures, and stops on success or when the app is sleeping. The volatile _fingerprint_loop flag
 * is shared between OnResume and CheckFingerprint so that only one loop runs at a time.
 */
using System;
using System.Threading.Tasks;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class BasePasscodePage : PortraitContentPage
    {
        /// <summary>
        /// Protected so derived pages can place and configure these controls.
        /// </summary>
        protected PinPad _pin_pad;
        protected PinDigits _pin_digits;
        protected StackLayout _layout;
        /// <summary>
        /// Set when a loop starts and cleared on success or when the app is sleeping; it is read
        /// from a thread-pool task, hence volatile.
        /// </summary>
        volatile bool _fingerprint_loop;

        public BasePasscodePage () {
            _pin_pad = new PinPad ();
            // Biometric availability and the user setting are read once here; the fingerprint
            // button's visibility is not refreshed later.
            _pin_pad.SetFingerprintVisible (DependencyService.Get<IBiometrics> ().IsAvailable () && Program.GetFingerprintEnabledSetting ());

            _pin_digits = new PinDigits ();

            _layout = new StackLayout { Spacing = 25 };

            // A 320x480 screen in either orientation gets 55 buttons with spacing 9, 20 digits,
            // tighter margins and a spacing of 15 instead of 25.
            if (App.PageWidth == 320 && App.PageHeight == 480 || App.PageWidth == 480 && App.PageHeight == 320) {
                _pin_pad.ButtonSize = 55;
                _pin_pad.ButtonSpace = 9;
                _pin_digits.DigitSize = 20;
                _layout.Margin = new Thickness (20, 10, 20, 10);
                _layout.Spacing = 15;
            }
        }

        public override void OnResume () {
            base.OnResume ();
            // Applies only on Android when the page is bound to a PasscodeViewModel; the keyboard
            // is hidden before the loop starts.
            if (Device.OS == TargetPlatform.Android && BindingContext is PasscodeViewModel) {
                var vm = (PasscodeViewModel)BindingContext;
                DependencyService.Get<IKeyboard> ().HideKeyboard ();

                Task.Run (() => {
                    // Sleeping apps and already-running loops are skipped, so repeated resumes do
                    // not stack evaluations.
                    if (DependencyService.Get<IBiometrics> ().IsAvailable () && Program.GetFingerprintEnabledSetting () && !App.Sleeping && !_fingerprint_loop) {
                        _fingerprint_loop = true;
                        CheckFingerprint (vm);
                    }
                });
            }
        }

        /// <summary>
        /// async void and self-recursive: each retry is started without being awaited, so failures
        /// never reach OnResume.
        /// </summary>
        protected async void CheckFingerprint (PasscodeViewModel vm) {
            // Every attempt, including the first, waits one second before evaluating.
            await Task.Delay (1000);
            var status = await DependencyService.Get<IBiometrics> ().Evaluate ();
            if (status.Result) {
                _fingerprint_loop = false;
                Device.BeginInvokeOnMainThread (() => {
                    // A successful match runs the view model's fingerprint command on the UI
                    // thread.
                    vm.FingerprintCommand.Execute (null);
                });
            } else if (Device.OS == TargetPlatform.Android) {
                // A CleanSensor status produces no toast; every other failure is turned into a
                // message by StatusToMessage.
                if (status.Status != global::MineVik.MobileShared.Interfaces.FingerprintStatus.CleanSensor) {
                    Device.BeginInvokeOnMainThread (() => {
                        var msg = StatusToMessage (status.Status);
                        var toast = new TextToast (msg);
                        // The toast is centred horizontally, with its top placed at a quarter of
                        // the free height plus 45 on iOS, 20 on Android and 0 otherwise. For
                        // example, an Android page 640 high with a 40-high toast gives
                        // (640-40)/4+20 = 170.
                        ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (this.Width - toast.Width) / 2),
                            Constraint.Constant ((this.Height - toast.Height) / 4 + Device.OnPlatform<int> (45, 20, 0)), null, null);
                    });
                }
                await Task.Delay (1000);
                // Clearing the flag here lets the next resume start a fresh loop.
                if (App.Sleeping) {
                    _fingerprint_loop = false;
                    return;
                }
                // Only Android reaches this retry; on other platforms a failed evaluation ends the
                // method without another attempt.
                CheckFingerprint (vm);
            }
        }

        /// <summary>
        /// Failed maps to the cancelled text, and any unlisted status falls back to the same text
        /// as CouldntRead.
        /// </summary>
        string StatusToMessage (MobileShared.Interfaces.FingerprintStatus status) {
            if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.Success) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_success;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.CleanSensor) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_clean_sensor;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.CouldntRead) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_cant_read;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.Partial) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_partial;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.TooFast) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_too_fast;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.TooSlow) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_too_slow;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.Failed) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_cancelled;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.HwUnavailable) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_hw_unavailable;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.LockedOut) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_locked_out;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.Timeout) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_timeout;
            } else if (status == global::MineVik.MobileShared.Interfaces.FingerprintStatus.UnableToProcess) {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_unable_to_process;
            } else {
                return global::MineVik.MineVik.Resources.Strings.fingerprint_status_cant_read;
            }
        }
    }
}
