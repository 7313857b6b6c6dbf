/*
 * Builds the two notification channels, general and downloads, both with default importance;
 * notifications pick a channel by these ids.
 */
using Android.App;

namespace MineVik.MobileShared.Android.Utils
{
    public static class PushNotificationChannelsUtils
    {
        public static readonly string GENERAL_CHANNEL_ID = "general_notification_channel";
        public static readonly string DOWNLOAD_CHANNEL_ID = "download_notification_channel";

        /// <summary>
        /// A channel takes effect only once it is passed to
        /// NotificationManager.CreateNotificationChannel, and NotificationChannel requires Android
        /// 8.0 (API 26).
        /// </summary>
        public static NotificationChannel CreateGeneralChannel() {
            var importance = NotificationImportance.Default;

            return new NotificationChannel(GENERAL_CHANNEL_ID, "Notifications", importance);
        }

        public static NotificationChannel CreateDownloadChannel() {
            var importance = NotificationImportance.Default;

            return new NotificationChannel(DOWNLOAD_CHANNEL_ID, "Downloads", importance);
        }
    }
}
