/*
 * Receives Firebase Cloud Messaging events for the app. A new token is cleaned and sent, together
 * with a per-activity device id, through MessagingCenter as "PushNotificationRegistration". An
 * incoming message's data fields are read into a type, an entity id, a text and extra content. If
 * there is text, CreateNotification either posts a system notification whose tap opens
 * SplashActivity with a deep link, or, when the app is in the foreground with a user logged in,
 * passes the data to PushNotificationUtils.
 */
using System;
using System.Collections.Generic;
using Android.App;

using Java.Lang;

using Xamarin.Forms;

using MineVik.MobileShared.Interfaces;
using Android.Content;
using Android.Util;
using Android.Media;
using Android.OS;
using Android;
using AndroidX.Core.App;
using Firebase.Messaging;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Android.Utils;

namespace MineVik.MineVik.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnNewToken(string token)
        {
            // Get updated InstanceID token.
            if (!string.IsNullOrWhiteSpace(token))
            {
                string deviceID = GetDeviceID();

                // Strips angle brackets from both ends and removes all spaces, e.g. "<ab cd>"
                // becomes "abcd".
                token = token.Trim('<').Trim('>').Replace(" ", "");

                AndroidPNRegistration reg_msg = new AndroidPNRegistration()
                {
                    Token = token,
                    DeviceId = deviceID
                };

                // The sender is an empty string, so subscribers must listen with string as the
                // sender type and this message name to receive reg_msg.
                MessagingCenter.Send(string.Empty, "PushNotificationRegistration", reg_msg);
            }
        }

        // [START receive_message]
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                string entityId = string.Empty;
                // Data-only messages have no notification payload; their text comes from the data.
                string notificationMessage = message.GetNotification()?.Body;
                // Type 0 is used when the data has no type field.
                PushNotificationType type = 0;
                Dictionary<string, string> content = new Dictionary<string, string>();

                // A message without data entries produces nothing, even if it carries a
                // notification body.
                if (message.Data != null && message.Data.Count > 0)
                {
                    if (message.Data.ContainsKey("type"))
                    {
                        // A non-numeric type throws, and the catch below drops the whole message.
                        type = (PushNotificationType)int.Parse(message.Data["type"]);
                    }

                    if (message.Data.ContainsKey("id"))
                    {
                        entityId = message.Data["id"];
                    }

                    if (message.Data.ContainsKey("message"))
                    {
                        // A message text in the data replaces the notification body.
                        notificationMessage = message.Data["message"];
                    }

                    if (message.Data.ContainsKey("sm_message_id"))
                    {
                        // This id and sm_entity_id are parsed by FromCompactQueryString and stored
                        // as its ToString result; sm_entity_type is stored as sent.
                        content.Add("sm_message_id", message.Data["sm_message_id"].FromCompactQueryString().ToString());
                    }


                    if (message.Data.ContainsKey("sm_entity_id"))
                    {
                        content.Add("sm_entity_id", message.Data["sm_entity_id"].FromCompactQueryString().ToString());
                    }

                    if (message.Data.ContainsKey("sm_entity_type"))
                    {
                        content.Add("sm_entity_type", message.Data["sm_entity_type"]);
                    }

                    Log.Debug(TAG, "From: " + message.From);
                    Log.Debug(TAG, "Notification Message Body: " + notificationMessage);

                    // Nothing is shown when neither the notification nor the data gave any text.
                    if (!string.IsNullOrEmpty(notificationMessage))
                    {
                        CreateNotification("New Message", type, entityId, notificationMessage, content);
                    }
                }
            }
            catch (System.Exception)
            {

                //ignore key requests
            }           
        }
        // [END receive_message]

        void CreateNotification(string title, PushNotificationType type, string entity_id, string message, Dictionary<string, string> content)
        {
            // Forms.Context is null while no activity is alive; the service itself then serves.
            Context context = Xamarin.Forms.Forms.Context ?? this;
            bool user_logged_in = Program.UserLoggedIn();
            
            var managerCompat = NotificationManagerCompat.From(context);
            // With notifications turned off for the app, the message is dropped, including the
            // in-app path.
            if (!managerCompat.AreNotificationsEnabled())
            {
                return;
            }

            // The non-short-circuit | evaluates both sides; either one being true leads to a
            // system notification.
            if (Program.AppInBackground | !user_logged_in)
            {
                // The time in milliseconds, cut to int, is the PendingIntent request code, so
                // different notifications get separate intents rather than UpdateCurrent
                // overwriting one intent's DeepLinkParams.
                var intMyMessageId = (int)(DateTime.Now.Ticks / 10000);
                
                string deep_link_url = DeepLinkUtils.Build(type, entity_id, content);

                Intent intent = new Intent(context, typeof(SplashActivity));
                // NewTask lets the intent start from a service context; ClearTop removes
                // activities above SplashActivity if it is already in the task.
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                intent.PutExtra("DeepLinkParams", deep_link_url);

                NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(context)
                            .SetContentIntent(PendingIntent.GetActivity(this, intMyMessageId, intent, PendingIntentFlags.UpdateCurrent))
                            .SetContentTitle(title)
                            .SetContentText(message)
                            .SetPriority(NotificationCompat.PriorityDefault)
                            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                            .SetAutoCancel(true);

                // API 26 and later require a notification channel.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    notificationBuilder.SetChannelId(PushNotificationChannelsUtils.GENERAL_CHANNEL_ID);
                }

                var notificationManager = NotificationManagerCompat.From(context);
                // The id is always 0, so each new notification replaces the one before it.
                notificationManager.Notify(notificationId: 0, notification: notificationBuilder.Build());
            }
            else
            {
                PushNotificationUtils.BuildPushNotificationMessage(type, entity_id, message, content);
            }

            
        }

        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }

        // Returns empty when no Activity is current, and the token is then sent with an empty
        // device id. Otherwise a GUID is made once and committed, and later calls read it back.
        // GetPreferences is private to that activity, so a different current activity keeps its
        // own id.
        private string GetDeviceID()
        {
            Activity activity = Xamarin.Forms.Forms.Context as Activity;
            if (activity == null)
            {
                return string.Empty;
            }
            Android.Content.ISharedPreferences pref = activity.GetPreferences(FileCreationMode.Private);
            Android.Content.ISharedPreferencesEditor edit = pref.Edit();
            string deviceID = pref.GetString("deviceID", string.Empty);


            if (string.IsNullOrEmpty(deviceID))
            {
                deviceID = System.Guid.NewGuid().ToString();
                edit.PutString("deviceID", deviceID);
                edit.Commit();
            }

            return deviceID;
        }
    }

}
