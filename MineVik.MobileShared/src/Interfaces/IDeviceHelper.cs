/*
 * Device contract plus an OS version holder. OSVersion compares its own Major.Minor against a
 * required version. IDeviceHelper exposes device identity and version strings, capability checks,
 * vibration and keeping the screen on, and voice commands that report through an update callback
 * and a finished callback.
 */
using MineVik.Data.Core.Ocean;

namespace MineVik.MobileShared.Interfaces
{
	public class OSVersion
	{
		public int Major	{ get; set; }
		public int Minor	{ get; set; }

		/// <summary>
		/// Returns true when this version is at least major.minor: the major number decides, and
		/// the minor number counts only on a tie. Example: 11.2 against 11.3 gives false, while
		/// against 10.9 or 11.2 it gives true.
		/// </summary>
		public bool CheckAgainstOSVersion(int major, int minor)
		{
			if (Major > major) {
				return true;
			}
			else if (Major < major) {
				return false;
			}
			// Major versions are equal. Check minor.

			if (Minor < minor) {
				return false;
			}

			return true;
		}
	}

	public interface IDeviceHelper
	{
		string DeviceName();
		string DeviceID();
		string ClientDescription();
		string ClientPlatform();
		string ClientVersion();
		string Version();
		string VersionCode();
		string SystemName();
		OSVersion GetOSVersion();
		void Vibrate();
		bool HasCameraSupport();
		bool IsCameraAuthorized();
		bool HasVoiceCommandSupport();
		void StartVoiceCommand(OceanAsyncCallback<string> updateCallback, OceanAsyncCallback<string> finishedCallback);
		void KeepScreenOn(bool enabled);
		bool HasArSupport();
	}
}
