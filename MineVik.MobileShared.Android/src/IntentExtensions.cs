using System.Collections.Generic;
using Android.Content;

namespace MineVik.MobileShared.Android
{
    public static class IntentExtensions
    {
        /// <summary>
        /// Attaches the files to a send intent (its stream extra) and lets the receiving app read
        /// them.
        /// </summary>
        public static Intent AddAttachments(this Intent intent, List<global::Android.Net.Uri> uris)
        {
            intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            return intent;
        }
    }
}
