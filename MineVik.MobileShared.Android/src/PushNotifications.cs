/*
 * Posts local notifications on the app's general channel and registers the device for push
 * messages. Each notification uses identifier.GetHashCode() as its id, so posting again with the
 * same identifier replaces the earlier one; progress and completion updates reach a single
 * notification this way. Register creates or reloads a persistent device ID and broadcasts it
 * through MessagingCenter, and Enabled reports whether the user allows notifications. All methods
 * use the context captured at construction.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;
using Java.IO;
using Xamarin.Forms;
using NotificationPriority = Android.App.NotificationPriority;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.PushNotifications))]
namespace MineVik.MobileShared.Android
{
    public class PushNotifications : IPushNotifications
    {
        /// <summary>
        /// Subscribers must listen for this message with a string sender and AndroidPNRegistration
        /// arguments to receive Register's broadcast.
        /// </summary>
        public static string MessageId
        {
            get { return "PushNotificationRegistration"; }
        }

        private Context context;

        public PushNotifications()
        {
            // Captured once, so later calls keep using this context even if Forms.Context changes.
            context = Xamarin.Forms.Forms.Context;
        }

        public void OpenFileNotification(string identifier, string title, string message, string file_path)
        {
            File file = new File(file_path);
            global::Android.Net.Uri local_uri;
           
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                local_uri = FileProvider.GetUriForFile(context, context.PackageName + ".provider", file);
            }
            else
            {
                local_uri = global::Android.Net.Uri.FromFile(file);
            }

            // The MIME type is guessed from the file extension; an unknown extension gives a null
            // type.
            string extension = MimeTypeMap.GetFileExtensionFromUrl(file_path);
            string mime_type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            var openFileIntent = new Intent(Intent.ActionView);
            // Lets the receiving viewer read the content URI.
            openFileIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            openFileIntent.SetDataAndType(local_uri, mime_type);

            var notificationManager = NotificationManagerCompat.From(context);

            // Tapping opens the file in a viewer, and SetAutoCancel dismisses the notification at
            // the same time.
            var builder = new NotificationCompat.Builder(context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetContentIntent(
                        PendingIntent.GetActivity(context, 1, openFileIntent,
                        PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable))
                        .SetSmallIcon(Resource.Drawable.icon)
                        .SetContentTitle(title)
                        .SetContentText(message)
                        .SetPriority((int)NotificationPriority.Default) // 0 (default)
                        .SetAutoCancel(true)
                        .SetOngoing(false);

            notificationManager.Notify(identifier.GetHashCode(), builder.Build());
        }

        /// <summary>
        /// Tapping relaunches the app with custom_info in the DeepLinkParams extra; the types flags
        /// decide sound and whether the notification can be dismissed.
        /// </summary>
        public void DisplayNotification(string identifier, string title, string message, NotificationAlertType types, string custom_info)
        {
            var notificationManager = NotificationManagerCompat.From(context);

            Intent intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            intent.PutExtra("DeepLinkParams", custom_info);
            // The request code is the identifier's hash, so each identifier gets its own pending
            // intent; UpdateCurrent makes a repost with the same identifier carry the new
            // custom_info, and OneShot allows the intent to be used only once.
            var builder = new NotificationCompat.Builder(context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetContentIntent(
                    PendingIntent.GetActivity(context, identifier.GetHashCode(), intent,
                    PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default) // 0 (default)
                .SetOnlyAlertOnce(true);

            // Without the Sound flag the sound is set to null, so the notification is silent.
            if ((types & NotificationAlertType.Sound) != NotificationAlertType.Sound)
            {
                builder.SetSound(null);
            }

            // Ongoing notifications cannot be swiped away and do not close on tap; all others
            // close when tapped.
            if ((types & NotificationAlertType.Ongoing) == NotificationAlertType.Ongoing)
            {
                builder.SetAutoCancel(false);
                builder.SetOngoing(true);
            }
            else
            {
                builder.SetAutoCancel(true);
                builder.SetOngoing(false);
            }

            notificationManager.Notify(identifier.GetHashCode(), builder.Build());
        }

        /// <summary>
        /// A status notification with no tap action; while finished is false it stays ongoing, and
        /// a later call with true and the same identifier replaces it with a dismissible one.
        /// </summary>
        public void DisplayNotification(string identifier, string title, string message, bool finished)
        {
            var notificationManager = NotificationManagerCompat.From(context);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default) // 0 (default)
                .SetOnlyAlertOnce(true);

            if (finished)
            {
                builder.SetAutoCancel(true);
                builder.SetOngoing(false);
            }
            else
            {
                // Auto-cancel is left at the builder's default here.
                builder.SetOngoing(true);
            }

            notificationManager.Notify(identifier.GetHashCode(), builder.Build());
        }

        /// <summary>
        /// Repeated calls with the same identifier update a single bar, and SetOnlyAlertOnce keeps
        /// those updates from alerting again.
        /// </summary>
        public void DisplayProgressNotification(string identifier, string title, string message, int percentage)
        {
            const int MAX_PERCENTAGE = 100;

            var notificationManager = NotificationManagerCompat.From(context);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default) // 0 (default)
                .SetOnlyAlertOnce(true);

            // Only exactly 100 ends the progress: SetProgress(0, 0) removes the bar and the
            // notification becomes dismissible. Any other value, for example 45, shows 45 of 100
            // and stays ongoing; values above 100 also stay ongoing.
            if (percentage.Equals(MAX_PERCENTAGE))
            {
                builder.SetOngoing(false);
                builder.SetProgress(0, 0, false);
            }
            else
            {
                builder.SetOngoing(true);
                builder.SetProgress(MAX_PERCENTAGE, percentage, false);
            }

            notificationManager.Notify(identifier.GetHashCode(), builder.Build());
        }

        /// <summary>
        /// Sends the device ID over MessagingCenter with an empty string as sender. Any exception,
        /// such as a failure reading preferences, is swallowed, so the caller gets no sign of
        /// failure.
        /// </summary>
        public void Register()
        {
            try
            {
                string deviceID = GetDeviceID();

                var pnRegistration = new AndroidPNRegistration { DeviceId = deviceID };

                Xamarin.Forms.MessagingCenter.Send(string.Empty, MessageId, pnRegistration);
            }
            catch
            {
            }
        }

        public void Unregister()
        {
        }

        /// <summary>
        /// On API 26 and later, notifications count as enabled only if the app-level switch is on
        /// and at least one channel has an importance other than None; with no channels at all the
        /// result is false. Earlier versions check only the app-level switch.
        /// </summary>
        public bool Enabled()
        {
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                if (!notificationManager.AreNotificationsEnabled())
                    return false;

                foreach (NotificationChannel channel in notificationManager.NotificationChannels)
                {
                    if (channel.Importance != NotificationImportance.None)
                        return true;
                }

                return false;
            }


            return notificationManager.AreNotificationsEnabled();
        }

        /// <summary>
        /// Returns a GUID that is generated on the first call and kept in preferences under
        /// "deviceID", so later calls and later runs get the same ID.
        /// </summary>
        private string GetDeviceID()
        {
            string result = string.Empty;

            // GetPreferences returns preferences private to the current activity, so the stored ID
            // lives in that activity's preference file.
            var prefs = (Xamarin.Forms.Forms.Context as Activity).GetPreferences(FileCreationMode.Private);
            var prefEditor = prefs.Edit();

            result = prefs.GetString("deviceID", string.Empty);

            if (string.IsNullOrEmpty(result))
            {
                result = System.Guid.NewGuid().ToString();
                prefEditor.PutString("deviceID", result);
                // Commit writes synchronously, so the new ID is saved before it is returned.
                prefEditor.Commit();
            }

            return result;
        }
    }
}
