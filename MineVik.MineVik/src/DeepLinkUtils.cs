/*
 * Builds an in-app deep link query string for a push notification, choosing the target page from
 * the notification type. The entity id or the content dictionary supplies the extra parameters,
 * and unknown types produce an empty string.
 */
using System.Collections.Generic;

using Xamarin.Essentials;
using MineVik.MineVik.Models;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class DeepLinkUtils
    {
        public static string Build(PushNotificationType type, string entity_id, Dictionary<string, string> content)
        {
            // Each case appends to this prefix. For example, Appointments with entity_id "42"
            // gives "?cmd=dl&pageid=appts&pid=42".
            string base_link = "?cmd=dl&pageid=";

            switch (type)
            {
                case PushNotificationType.News:
                    base_link += "news";
                    break;
                case PushNotificationType.Media:
                    base_link += "media";
                    break;
                case PushNotificationType.Appointments:
                    base_link += "appts&pid=" + entity_id;
                    break;
                case PushNotificationType.Questionnaires:
                    base_link += "quests&pid=" + entity_id;
                    break;
                case PushNotificationType.SharedDocs:
                    base_link += "sedocs&pid=" + entity_id;
                    break;
                case PushNotificationType.Aquarium:
                    base_link += "aquarium&pid=" + entity_id;
                    break;
                case PushNotificationType.Chat:
                    // All three keys must be present, since the Dictionary indexer throws
                    // KeyNotFoundException for a missing key.
                    base_link += "chat&mid=" + content["sm_message_id"] + "&rid=" + content["sm_entity_id"] + "&rtype=" + content["sm_entity_type"];
                    break;
                case PushNotificationType.FileOpen:
                    base_link += "fopen&path=" + content["file_path"];
                    break;
                // An empty result lets callers tell that no link applies.
                default:
                    base_link = string.Empty;
                    break;
            }

            return base_link;
        }
    }
}
