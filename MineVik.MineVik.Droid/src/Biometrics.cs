using System.Threading.Tasks;

using Android.App;

using AndroidX.Core.Hardware.Fingerprint;

using MineVik.MobileShared.Interfaces;

using CancellationSignal = AndroidX.Core.OS.CancellationSignal;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.Biometrics))]
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Fingerprint check through the device's fingerprint manager. The status carries the
    /// manager's error codes, which FingerprintStatus mirrors.
    /// </summary>
    public class Biometrics : IBiometrics
    {
        CancellationSignal _Cancel;

        static FingerprintManagerCompat Manager => FingerprintManagerCompat.From(Application.Context);

        /// <summary>
        /// True when the device has a sensor and at least one enrolled finger.
        /// </summary>
        public bool IsAvailable()
        {
            return Manager.IsHardwareDetected && Manager.HasEnrolledFingerprints;
        }

        /// <summary>
        /// Listens until a finger matches or the manager gives up (error, cancel, lockout); a
        /// finger that does not match keeps it listening, as on the lock screen.
        /// </summary>
        public Task<FingerprintResult> Evaluate()
        {
            var callback = new AuthenticationCallback();
            _Cancel = new CancellationSignal();
            Manager.Authenticate(null, 0, _Cancel, callback, null);
            return callback.Result.Task;
        }

        public void Cancel()
        {
            _Cancel?.Cancel();
        }

        class AuthenticationCallback : FingerprintManagerCompat.AuthenticationCallback
        {
            public readonly TaskCompletionSource<FingerprintResult> Result = new TaskCompletionSource<FingerprintResult>();

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                Result.TrySetResult(new FingerprintResult { Result = true, Status = FingerprintStatus.AcquiredGood });
            }

            public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
                Result.TrySetResult(new FingerprintResult { Result = false, Status = (FingerprintStatus)errMsgId });
            }
        }
    }
}
