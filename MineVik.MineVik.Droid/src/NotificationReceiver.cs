/*
 * Handles the broadcasts raised when a notification is tapped or dismissed and keeps the stored
 * notification list in step. On a tap it launches SplashActivity with the notification's deep-link
 * data and cancels the notification. In both cases it removes the entry whose Id matches the
 * intent's NotificationId from the JSON list in the MainActivity-named preferences and writes the
 * list back. Any exception goes to ExceptionHandler.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;

using MineVik.Utility;

using Newtonsoft.Json;

namespace MineVik.MineVik.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "notification_cancelled", "notification_clicked" })]
    [IntentFilter(new string[] { "android.intent.action.BOOT_COMPLETED" })]
    public class NotificationReceiver : WakefulBroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Intents without extras, such as a plain boot broadcast, stop here without
                // touching preferences.
                if (context == null || intent == null || intent.Extras == null)
                    return;

                string action = intent.Action;
                var preferenceNotification = context.GetSharedPreferences(typeof(global::MineVik.MineVik.Droid.MainActivity).Name, FileCreationMode.Private);
                if (preferenceNotification != null)
                {
                    var editor = preferenceNotification.Edit();
                    // An empty stored string deserialises to null, and null serialises back as
                    // "null", so the list can stay null across calls; the null check below covers
                    // that.
                    List<MyOrthoNotification> myNotifications = JsonConvert.DeserializeObject<List<MyOrthoNotification>>(preferenceNotification.GetString("NotificationList", string.Empty));
                    // GetInt returns 0 when the extra is missing, which then matches only an entry
                    // whose Id is 0.
                    int NotificationID = intent.Extras.GetInt("NotificationId");

                    if (action.Equals("notification_clicked"))
                    {
                        var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                        var newIntent = new Intent(context, typeof(global::MineVik.MineVik.Droid.SplashActivity));
                        newIntent.AddFlags(ActivityFlags.NewTask);
                        newIntent.PutExtra("DeepLinkParams", intent.Extras.GetString("DeepLinkParams"));

                        context.StartActivity(newIntent);
                        notificationManager.Cancel(NotificationID);
                    }

                    if (myNotifications != null && myNotifications.Count > 0)
                    {
                        // Only the first entry with a matching Id is removed.
                        int index = myNotifications.FindIndex(x => x.Id == NotificationID);
                        if (index != -1)
                        {
                            myNotifications.RemoveAt(index);
                        }
                    }

                    string strMyNotifications = JsonConvert.SerializeObject(myNotifications);
                    editor.PutString("NotificationList", strMyNotifications);
                    editor.Apply();
                    editor.Commit();
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }
    }
}
