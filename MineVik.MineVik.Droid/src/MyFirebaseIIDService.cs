/*
 * Receives Firebase instance-ID token refreshes, normalises the new token and looks up a
 * per-install device ID kept in the activity's private preferences.
 */
using Android.App;

using Firebase.Iid;

using System;

using Android.Content;

using Android.Util;

namespace MineVik.MineVik.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        private const string TAG = "MyFirebaseIIDService";

        // Called by Firebase when the token changes; only the fact of the refresh is logged, never
        // the token itself.
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token received");
            SendRegistrationToServer(refreshedToken);
        }

        private void SendRegistrationToServer(string token)
        {
            string transformedToken = token;
            if (!string.IsNullOrWhiteSpace(transformedToken))
            {
                // Strips leading and trailing angle brackets and every space, e.g. "<ab cd>"
                // becomes "abcd"; null or blank tokens are left unchanged.
                transformedToken = transformedToken.Trim('<').Trim('>').Replace(" ", "");
            }

            var deviceID = GetDeviceID();
        }

        private string GetDeviceID()
        {
            // The preferences are only reachable when the Forms context is an Activity.
            var activity = Xamarin.Forms.Forms.Context as Activity;
            if (activity == null)
            {
                return string.Empty;
            }
            // The ID is generated once, committed synchronously and reused on later calls, so it
            // stays stable until the app's data is cleared.
            ISharedPreferences preferences = activity.GetPreferences(FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            string deviceId = preferences.GetString("deviceID", string.Empty);
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                editor.PutString("deviceID", deviceId);
                editor.Commit();
            }
            return deviceId;
        }
    }
}
