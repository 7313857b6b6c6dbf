using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using AndroidX.Core.App;

using MineVik.MineVik.Models;
using MineVik.MobileShared.Android.Utils;

using Newtonsoft.Json;

namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Pushes that arrive while a user works in the app. There is one notification per push type;
    /// its count and latest message are kept in MainActivity's "NotificationList" (MyOrthoNotification
    /// entries) until NotificationReceiver hears that it was tapped, which opens the push's deep
    /// link, or dismissed.
    /// </summary>
    public static class PushNotificationUtils
    {
        public static void BuildPushNotificationMessage(PushNotificationType type, string entity_id, string message, Dictionary<string, string> content)
        {
            Context context = Xamarin.Forms.Forms.Context;
            var preferences = context.GetSharedPreferences(typeof(MainActivity).Name, FileCreationMode.Private);
            var notifications = JsonConvert.DeserializeObject<List<MyOrthoNotification>>(preferences.GetString("NotificationList", string.Empty)) ?? new List<MyOrthoNotification>();

            MyOrthoNotification notification = notifications.Find(x => x.Type == type);
            if (notification == null)
            {
                notification = new MyOrthoNotification { Id = MainActivity.NOTIFICATION_ID + (int)type, Type = type };
                notifications.Add(notification);
            }
            notification.Count++;
            notification.Message = message;
            preferences.Edit().PutString("NotificationList", JsonConvert.SerializeObject(notifications)).Commit();

            var builder = new NotificationCompat.Builder(context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetContentIntent(ReceiverIntent(context, "notification_clicked", notification.Id, DeepLinkUtils.Build(type, entity_id, content)))
                .SetDeleteIntent(ReceiverIntent(context, "notification_cancelled", notification.Id, null))
                .SetContentTitle("New Message")
                .SetContentText(message)
                .SetNumber(notification.Count)
                .SetAutoCancel(true);

            NotificationManagerCompat.From(context).Notify(notification.Id, builder.Build());
        }

        static PendingIntent ReceiverIntent(Context context, string action, int notification_id, string deep_link)
        {
            var intent = new Intent(context, typeof(NotificationReceiver)).SetAction(action);
            intent.PutExtra("NotificationId", notification_id);
            intent.PutExtra("DeepLinkParams", deep_link);
            return PendingIntent.GetBroadcast(context, notification_id, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        /// <summary>
        /// An id a push carries in its data as a Guid's 16 bytes in URL-safe base64 without padding
        /// (22 characters, fit for a query string).
        /// </summary>
        public static Guid FromCompactQueryString(this string value)
        {
            return new Guid(Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/') + "=="));
        }
    }
}
