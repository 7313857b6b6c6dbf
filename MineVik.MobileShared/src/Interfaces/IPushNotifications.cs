/*
 * Push notification contract: register or unregister, check Enabled, and show plain, progress or
 * file-opening notifications keyed by an identifier. AndroidPNRegistration pairs a token with a
 * device id.
 */
using System;

namespace MineVik.MobileShared.Interfaces
{
	public class AndroidPNRegistration {
		public string Token { get; set; }
		public string DeviceId { get; set; }
	}

	public interface IPushNotifications
	{
		void OpenFileNotification(string identifier, string title, string message, string file_path);
		void DisplayNotification(string identifier, string title, string message, NotificationAlertType types, string custom_info);
		void DisplayNotification(string identifier, string title, string message, bool finished);
		void DisplayProgressNotification (string identifier, string title, string message, int percentage);
		void Register();
		void Unregister();

		bool Enabled();
	}
	
	/// <summary>
	/// Members combine bitwise: Alert | Sound | Badge is 1 + 256 + 512 = 769, and None (0) sets no
	/// flag.
	/// </summary>
	[Flags]
	public enum NotificationAlertType {
		None		= 0,
		Alert		= 1,
		Sound		= 256,
		Badge		= 512,
		Ongoing		= 1024,
		// A file being downloaded: an ongoing notification.
		FileDownload	= Ongoing
	}

	public enum NotificationPriority {
		Low,
		Medium,
		High,
		Urgent
	}
}
