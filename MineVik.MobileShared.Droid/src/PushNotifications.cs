/*
 * Shows local Android notifications for files, messages and progress, and reports whether the user
 * allows notifications. It also publishes the Firebase push token, paired with a device ID, to
 * shared code. Every notification uses the general channel, and its id is the hash of the caller's
 * identifier, so repeating an identifier updates that notification instead of adding one. The
 * Android context is taken once from Forms.Context at construction and used by every later call.
 * Register hands its result over MessagingCenter under MessageId rather than returning it.
 */
using System;
using System.Text;
using System.Linq;

using Android.App;

namespace MineVik.MobileShared.Droid
{
    using MineVik.MobileShared.Interfaces;
    using MineVik.MobileShared.Droid.Utils;

    using Android.Content;
    using Android.Net;

    using AndroidX.Core.App;

    using Firebase.Iid;
    using Xamarin.Forms;

    public class PushNotifications : IPushNotifications
    {
        Context context;

        /// <summary>
        /// Message name that subscribers must use with MessagingCenter to receive the registration
        /// sent by Register.
        /// </summary>
        public static string MessageId
        {
            get
            {
                return "PushNotificationRegistration";
            }
        }

        public PushNotifications()
        {
            this.context = Forms.Context;
        }

        #region IPushNotifications implementation

        public void OpenFileNotification(string identifier, string title, string message, string file_path)
        {
            var file = new Java.IO.File(file_path);
            Android.Net.Uri fileURI;

            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.N)
            {
                fileURI = AndroidX.Core.Content.FileProvider.GetUriForFile(this.context, this.context.PackageName + ".provider", file);
            }
            else
            {
                fileURI = Android.Net.Uri.FromFile(file);
            }

            // The MIME type is looked up from the path's extension and can be null when the
            // extension is unknown.
            var extension = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(file_path);
            var type = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            var intent = new Intent(Android.Content.Intent.ActionView);
            // The read grant lets the viewer app open the provider URI. Tapping the notification
            // launches the viewer, and AutoCancel then removes the notification.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetDataAndType(fileURI, type);

            NotificationManagerCompat notification_manager = NotificationManagerCompat.From(this.context);

            NotificationCompat.Builder build = new NotificationCompat.Builder(this.context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetContentIntent(PendingIntent.GetActivity(this.context, 1, intent, PendingIntentFlags.CancelCurrent))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default)
                .SetAutoCancel(true);

            notification_manager.Notify(identifier.GetHashCode(), build.Build());
        }

        public void DisplayNotification(string identifier, string title, string message, NotificationAlertType types, string custom_info)
        {
            NotificationManagerCompat notification_manager = NotificationManagerCompat.From(this.context);

            Intent baseIntent = this.context.PackageManager.GetLaunchIntentForPackage(this.context.PackageName);
            // Tapping opens the app's launcher activity with custom_info in the "DeepLinkParams"
            // extra, for the app to read on start.
            baseIntent.PutExtra("DeepLinkParams", custom_info);

            // The PendingIntent request code is the identifier hash, so each notification keeps
            // its own intent. UpdateCurrent replaces the extras of an existing intent, and OneShot
            // lets it fire only once.
            NotificationCompat.Builder build = new NotificationCompat.Builder(this.context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetContentIntent(PendingIntent.GetActivity(this.context, identifier.GetHashCode(), baseIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default)
                .SetOnlyAlertOnce(true);

			// Sound is muted unless the Sound flag is present in types.
			if ((types & NotificationAlertType.Sound) != NotificationAlertType.Sound)
			{
				build.SetSound(null);
			}

			// With the Cancellable flag set, the notification is ongoing and stays after a tap.
			// Without it, the notification is dismissible and clears when tapped.
			if ((types & NotificationAlertType.Cancellable) == NotificationAlertType.Cancellable)
			{
				build.SetAutoCancel(false);
				build.SetOngoing(true);
			}
			else
            {
				build.SetAutoCancel(true);
				build.SetOngoing(false);
			}

            notification_manager.Notify(identifier.GetHashCode(), build.Build());
        }


		public void DisplayNotification(string identifier, string title, string message, bool finished)
		{ 
            NotificationManagerCompat notification_manager = NotificationManagerCompat.From(this.context);

			NotificationCompat.Builder build = new NotificationCompat.Builder(this.context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
				.SetSmallIcon(Resource.Drawable.icon)
				.SetContentTitle(title)
				.SetContentText(message)
				.SetPriority((int)NotificationPriority.Default)
				.SetOnlyAlertOnce(true);

            // Until finished is true, the notification is ongoing and has no tap action. The final
            // call with finished set makes it dismissible and turns on auto-cancel.
            if (finished)
            {
				build.SetAutoCancel(true);
				build.SetOngoing(false);
			}
			else
            {
				build.SetOngoing(true);
			}

			notification_manager.Notify(identifier.GetHashCode(), build.Build());
		}

		public void DisplayProgressNotification(string identifier, string title, string message, int percentage)
        {
            int progress_max = 100;

            NotificationManagerCompat notification_manager = NotificationManagerCompat.From(this.context);
        
            NotificationCompat.Builder build = new NotificationCompat.Builder(this.context, PushNotificationChannelsUtils.GENERAL_CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetPriority((int)NotificationPriority.Default)
                .SetOnlyAlertOnce(true);

			// Exactly 100 removes the bar and lets the user dismiss the notification. Any other
			// value shows a determinate bar out of 100, so 40 fills 40%, and values outside 0–100
			// are passed through as given. SetOnlyAlertOnce keeps each update from alerting again.
			if (percentage.Equals(progress_max))
			{
                build.SetOngoing(false);
				build.SetProgress(0, 0, false);
			}
			else
            {
				build.SetOngoing(true);
				build.SetProgress(progress_max, percentage, false);
			}

			notification_manager.Notify(identifier.GetHashCode(), build.Build());
        }

        public void Register()
        {
            try
            {
                // The token is read synchronously, and a blank token means nothing is sent.
                var token = FirebaseInstanceId.Instance.Token;

                if (!string.IsNullOrWhiteSpace(token))
                {
                    var deviceID = this.GetDeviceID();

                    var apn_data = token;
                    // Any surrounding angle brackets and all spaces are stripped before the token
                    // is paired with the device ID.
                    apn_data = apn_data.Trim('<').Trim('>');
                    apn_data = apn_data.Replace(" ", "");

                    var apn_registration = new AndroidPNRegistration()
                    {
                        Token = apn_data,
                        DeviceId = deviceID
                    };

                    // Subscribers must use a string sender type and an AndroidPNRegistration
                    // argument to receive this message. An exception anywhere in the try block
                    // ends the call without sending.
                    MessagingCenter.Send(string.Empty, MessageId, apn_registration);
                }
            }
            catch
            { }
        }

        public void Unregister()
        { }

        public bool Enabled()
        {
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Below Android 8 there are no notification channels, so the app-wide switch decides
            // on its own.
            if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.O)
            {
                //all notifications are active, unless the user manually disabled it later on
                return notificationManager.AreNotificationsEnabled();
            }

            //startin from Android 8, we have NotificationChannels, that offer more granular user choice

            //check if notifications are enabled overall
            if (!notificationManager.AreNotificationsEnabled())
                return false;

            //check if at least one channel is enabled
            foreach (NotificationChannel channel in notificationManager.NotificationChannels)
            {
                if (channel.Importance == NotificationImportance.None)
                    continue;

                //at least one channel has importance != NONE, then Notifications are enabled
                return true;
            }

            //no channel found with importance != 0 -> notifications disabled
            return false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns a per-install id kept in the current activity's private preferences under
        /// "deviceID". The first call creates a GUID and commits it synchronously; later calls read
        /// the same value back.
        /// </summary>
        private string GetDeviceID()
        {
            string device_id;

            var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;

            var pref = activity.GetPreferences(FileCreationMode.Private);
            var editor = pref.Edit();

            device_id = pref.GetString("deviceID", string.Empty);

            if (string.IsNullOrEmpty(device_id))
            {
                device_id = Guid.NewGuid().ToString();

                editor.PutString("deviceID", device_id);
                editor.Commit();
            }

            return device_id;
        }
        #endregion
    }
}
