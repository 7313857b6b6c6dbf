/*
 * Builds the two notification channel objects, general and downloads, with fixed IDs and default
 * importance. A channel only takes effect once it is passed to the NotificationManager, and the
 * type requires Android 8.0 (API 26) or later.
 */
using Android.App;
using Android.OS;
namespace MineVik.MobileShared.Droid.Utils
{
	public static class PushNotificationChannelsUtils
	{
		/// <summary>
		/// Notifications must be posted with these same IDs to land in the matching channels.
		/// </summary>
		public static readonly string GENERAL_CHANNEL_ID = "general_notification_channel";
		public static readonly string DOWNLOAD_CHANNEL_ID = "download_notification_channel";
		public static NotificationChannel CreateGeneralChannel()
		{
			var channel = new NotificationChannel(GENERAL_CHANNEL_ID,"Notifications", NotificationImportance.Default);
			return channel;
		}

        public static NotificationChannel CreateDownloadChannel()
        {
            var channel = new NotificationChannel(DOWNLOAD_CHANNEL_ID, "Downloads", NotificationImportance.Default);
            return channel;
        }
	}
}
