/*
 * Biometric contract: callers check IsAvailable, await Evaluate for a FingerprintResult whose
 * Status is a FingerprintStatus, and may call Cancel to stop a pending check. The enum holds an
 * Acquired group and an Error group, then aliases that reuse their values.
 */
using System.Threading.Tasks;

namespace MineVik.MobileShared.Interfaces
{
	public enum FingerprintStatus
	{
		AcquiredGood = 0,
		AcquiredPartial = 1,
		AcquiredInsufficient = 2,
		AcquiredImagerDirty = 3,
		AcquiredTooSlow = 4,
		AcquiredTooFast = 5,
		/// <summary>
		/// Error values restart at 1, so each one overlaps an Acquired value: a status of 1 equals
		/// both AcquiredPartial and ErrorHwUnavailable, and a comparison cannot tell the two groups
		/// apart.
		/// </summary>
		ErrorHwUnavailable = 1,
		ErrorUnableToProcess = 2,
		ErrorTimeout = 3,
		ErrorNoSpace = 4,
		ErrorCanceled = 5,
		ErrorLockout = 7,
		// Names the app uses for the members above.
		Success = AcquiredGood,
		Partial = AcquiredPartial,
		CouldntRead = AcquiredInsufficient,
		CleanSensor = AcquiredImagerDirty,
		TooSlow = AcquiredTooSlow,
		TooFast = AcquiredTooFast,
		HwUnavailable = ErrorHwUnavailable,
		UnableToProcess = ErrorUnableToProcess,
		Timeout = ErrorTimeout,
		Failed = ErrorCanceled,
		LockedOut = ErrorLockout
	}

	public interface IBiometrics
	{
		bool IsAvailable ();
		Task<FingerprintResult> Evaluate	();
		void Cancel ();
	}
}
