/*
 * Talks to the secure-messaging routes under /dapi: rules, message lists and read state, posted
 * messages and their attachments, attachment bytes and thumbnails, inbox groups, unread counts,
 * thread info and SMS templates. Every method builds a path from a template, appends it to the
 * Ocean base URL and deserializes the JSON reply. Posts use the string-body overload of
 * GetResponseString. No method here catches exceptions, so request and parse errors reach the
 * caller, while an empty reply gives null, false, zero or Guid.Empty. The later methods share the
 * small Get and Post helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using MineVik.DataModel.SecureMessage;
using Newtonsoft.Json;

namespace MineVik.Data.Ocean
{
    using SecureMessage = MineVik.DataModel.SecureMessage.SecureMessage;
    public class SecureMessageProxy : ProxyBase
    {
        public SecureMessageProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET
        public SecureMessageRules GetSecureMessageRules()
        {
            // The rules stay null on an empty reply, so callers must check before using them.
            SecureMessageRules rules = null;
            string methodPath = "/dapi/SecureMessageRules";

            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path);
            if (!String.IsNullOrEmpty(item))
            {
                rules = JsonConvert.DeserializeObject<SecureMessageRules>(item);
            }
            return rules;
        }

        public bool PostSecureMessageRead(string[] secureMessageIds)
        {
            bool flag = false;

            string updatePath = "/dapi/SecureMessages/Read?secureMessageIds={secureMessageIds}";
            // Ids are comma-joined into one query value, so ids a1 and b2 give
            // secureMessageIds=a1,b2; the request carries no body.
            updatePath = ReplaceValue(updatePath, "secureMessageIds", string.Join(",", secureMessageIds));
            Uri path = new Uri(Ocean.BaseURL + updatePath);            
            string item = Ocean.GetResponseString(path);
            if (!String.IsNullOrEmpty(item))
            {
                flag = JsonConvert.DeserializeObject<bool>(item);
            }
            return flag;
        }

        /// <summary>
        /// entityTypeCode and entityId become path segments, while the optional filters go into the
        /// query string.
        /// </summary>
        public List<SecureMessage> GetSecureMessages(string entityTypeCode, string entityId,
                            DateTime? sinceDateTime, DateTime? beforeDateTime, bool? unreadOnly,
                            int? page, int? pageSize)
        {
            List<SecureMessage> list = null;
            
            string methodPath = "/dapi/SecureMessages/{entityTypeCode}/{entityId}";
            methodPath = ReplaceValue(methodPath, "entityTypeCode", entityTypeCode);
            methodPath = ReplaceValue(methodPath, "entityId", entityId);
            // basePath keeps the path as it was before any filter, so the length test below can
            // tell whether a filter was added.
            string basePath = methodPath;

            if (sinceDateTime != null)
            {
                // The date is written in the invariant culture's format and is not escaped
                // here. The server must be able to parse what the device produces.
                methodPath = methodPath + "&sinceDateTime=" + sinceDateTime.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (beforeDateTime != null)
            {
                methodPath = methodPath + "&beforeDateTime=" + beforeDateTime.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (unreadOnly != null)
            {
                // unreadOnly prints as "True" or "False".
                methodPath = methodPath + "&unreadOnly=" + unreadOnly.ToString();
            }
            if (page != null)
            {
                methodPath = methodPath + "&page=" + page.ToString();
            }
            if (pageSize != null)
            {
                methodPath = methodPath + "&pageSize=" + pageSize.ToString();
            }
            // Every filter was appended with a leading '&'; if any was added, the first '&' is
            // replaced by '?'. With page 2 and pageSize 20 the suffix "&page=2&pageSize=20"
            // becomes "?page=2&pageSize=20".
            if (methodPath.Length > basePath.Length)
            {
                methodPath = basePath + "?" + methodPath.Substring(basePath.Length + 1);
            }

            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path);
            if (!String.IsNullOrEmpty(item))
            {
                list = JsonConvert.DeserializeObject<List<SecureMessage>>(item);
            }
            return list;
        }

        #endregion

        #region POST

        public Guid PostSecureMessage(SecureMessagePost secureMessage)
        {
            Guid retval = Guid.Empty;

            string methodPath = "/dapi/SecureMessages";

            // The message is serialized with default Newtonsoft settings and sent as the request
            // body.
            string jsonString = JsonConvert.SerializeObject(secureMessage);
            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path, jsonString);
            if (!String.IsNullOrEmpty(item))
            {
                // The reply holds the new message's Guid; Guid.Empty means the reply was empty.
                retval = JsonConvert.DeserializeObject<Guid>(item);
            }
            return retval;
        }

        /// <summary>
        /// Returns the attachment id as a string, or null on an empty reply; the resource routes
        /// below take an attachment id in the same path position.
        /// </summary>
        public string PostSecureMessageAttachment(string secureMessageId, SecureMessageAttachmentPost attachment)
        {            
            string retval = null;
            string methodPath = "/dapi/SecureMessage/{secureMessageId}/Attachment";
            methodPath = ReplaceValue(methodPath, "secureMessageId", secureMessageId);

            string jsonString = JsonConvert.SerializeObject(attachment);
            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path, jsonString);
            if (!String.IsNullOrEmpty(item))
            {
                retval = JsonConvert.DeserializeObject<string>(item);
            }
            return retval;
        }

        public bool PostSecureMessageAttachmentResource(string secureMessageId, string secureMessageAttachmentId, Byte[] resource)
        {
            bool retval = false;

            string methodPath = "/dapi/SecureMessage/{secureMessageId}/Attachment/{secureMessageAttachmentId}/Resource";
            methodPath = ReplaceValue(methodPath, "secureMessageId", secureMessageId);
            methodPath = ReplaceValue(methodPath, "secureMessageAttachmentId", secureMessageAttachmentId);

            // Newtonsoft writes a byte array as a base64 string, so the body is one JSON string,
            // not an array of numbers.
            string jsonString = JsonConvert.SerializeObject(resource);
            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path, jsonString);
            if (!String.IsNullOrEmpty(item))
            {
                retval = JsonConvert.DeserializeObject<bool>(item);
            }
            return retval;
        }
        
        public bool PostSecureMessageThumbAndImageAttachmentResource(string secureMessageId, string secureMessageAttachmentId, Byte[] image_blob)
        {            
            bool retval = false;
            // Same upload as the Resource route, but aimed at ImageBlob.
            string methodPath = "/dapi/SecureMessage/{secureMessageId}/Attachment/{secureMessageAttachmentId}/ImageBlob";
            methodPath = ReplaceValue(methodPath, "secureMessageId", secureMessageId);
            methodPath = ReplaceValue(methodPath, "secureMessageAttachmentId", secureMessageAttachmentId);

            string jsonString = JsonConvert.SerializeObject(image_blob);
            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path, jsonString);
            if (!String.IsNullOrEmpty(item))
            {
                retval = JsonConvert.DeserializeObject<bool>(item);
            }
            return retval;
        }

        #endregion

        #region GET

        /// <summary>
        /// Reads back through the same Resource route used for upload; the deserializer decodes the
        /// base64 JSON string into bytes.
        /// </summary>
        public byte[] GetSecureMessageAttachmentResource(string secureMessageId, string secureMessageAttachmentId)
        {            
            byte[] retval = null;

            string methodPath = "/dapi/SecureMessage/{secureMessageId}/Attachment/{secureMessageAttachmentId}/Resource";
            methodPath = ReplaceValue(methodPath, "secureMessageId", secureMessageId);
            methodPath = ReplaceValue(methodPath, "secureMessageAttachmentId", secureMessageAttachmentId);

            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path);
            if (!String.IsNullOrEmpty(item))
            {
                retval = JsonConvert.DeserializeObject<byte[]>(item);
            }
            return retval;
        }

        public byte[] GetSecureMessageThumbnailAttachment(string secureMessageId, string secureMessageAttachmentId)
        {
            byte[] retval = null;
            
            // Same shape as the resource read, but against the Thumbnail route.
            string methodPath = "/dapi/SecureMessage/{secureMessageId}/Attachment/{secureMessageAttachmentId}/Thumbnail";
            methodPath = ReplaceValue(methodPath, "secureMessageId", secureMessageId);
            methodPath = ReplaceValue(methodPath, "secureMessageAttachmentId", secureMessageAttachmentId);

            Uri path = new Uri(Ocean.BaseURL + methodPath);
            string item = Ocean.GetResponseString(path);
            if (!String.IsNullOrEmpty(item))
            {
                retval = JsonConvert.DeserializeObject<byte[]>(item);
            }
            return retval;
        }
        #endregion

        #region Groups, SMS and read state
        // Paths follow the /dapi/SecureMessages routes above; ids go in "B" format where the
        // caller passes a Guid.

        T Get<T>(string path)
        {
            // Shared GET helper: an empty reply gives default(T), which is null for classes, 0 for
            // int and Guid.Empty for Guid.
            string item = Ocean.GetResponseString(new Uri(Ocean.BaseURL + path));
            return String.IsNullOrEmpty(item) ? default(T) : JsonConvert.DeserializeObject<T>(item);
        }

        T Post<T>(string path, object body)
        {
            // Shared POST helper: the body is serialized to JSON before sending, and an empty
            // reply maps to default(T) as in Get.
            string item = Ocean.GetResponseString(new Uri(Ocean.BaseURL + path), JsonConvert.SerializeObject(body));
            return String.IsNullOrEmpty(item) ? default(T) : JsonConvert.DeserializeObject<T>(item);
        }

        /// <summary>The inbox groups the employee sees, in no set order.</summary>
        public List<SecureMessageGroup> GetSecureMessagingGroups(string employeeId)
        {
            // Null comes back when the reply is empty.
            return Get<List<SecureMessageGroup>>(ReplaceValue("/dapi/SecureMessageGroups/{employeeId}", "employeeId", employeeId));
        }

        /// <summary>The entities (threads) of one group, tagged with the group id asked for.</summary>
        public SecureMessageGroupResult GetSecureMessagingGroupEntities(string employeeId, string groupId)
        {
            // The two placeholders are filled one after the other, employeeId first and then
            // groupId.
            string path = ReplaceValue("/dapi/SecureMessageGroups/{employeeId}/{groupId}/Entities", "employeeId", employeeId);
            return Get<SecureMessageGroupResult>(ReplaceValue(path, "groupId", groupId));
        }

        public int GetTotalUnreadMessageCount(string employeeId)
        {
            // Zero here means either no unread messages or an empty reply.
            return Get<int>(ReplaceValue("/dapi/SecureMessages/UnreadCount/{employeeId}", "employeeId", employeeId));
        }

        /// <summary>Name, age, phone numbers, specialties and next appointments of a thread's entity.</summary>
        public EntityThreadInfo GetEntityThreadInfo(Guid entityId, string entityTypeCode)
        {
            string path = ReplaceValue("/dapi/SecureMessages/{entityTypeCode}/{entityId}/ThreadInfo", "entityTypeCode", entityTypeCode);
            // Here entityId is a Guid sent in "B" format, unlike GetSecureMessages, where it is
            // passed as a string.
            return Get<EntityThreadInfo>(ReplaceValue(path, "entityId", entityId.ToString("B")));
        }

        /// <summary>Null filters are left out of the query.</summary>
        public List<SMSTemplate> GetSMSTemplates(string search, int? page, int? pageSize, bool? activeOnly)
        {
            var query = new List<string>();
            // An empty search is skipped just like null. A given search is escaped, so "flu shot"
            // becomes search=flu%20shot.
            if (!String.IsNullOrEmpty(search)) query.Add("search=" + Uri.EscapeDataString(search));
            if (page != null) query.Add("page=" + page);
            if (pageSize != null) query.Add("pageSize=" + pageSize);
            if (activeOnly != null) query.Add("activeOnly=" + activeOnly);
            // With only page 1 and pageSize 20 the path is /dapi/SMSTemplates?page=1&pageSize=20;
            // with no filters it is the bare route.
            return Get<List<SMSTemplate>>("/dapi/SMSTemplates" + (query.Count > 0 ? "?" + string.Join("&", query) : ""));
        }

        /// <summary>The template's text with the entity's merge fields filled in.</summary>
        public string GetSMSTemplateMergedText(Guid entityId, string entityTypeCode, Guid templateId)
        {
            // Three placeholders are filled: the template and entity ids as "B"-format Guids and
            // the type code as given.
            string path = ReplaceValue("/dapi/SMSTemplates/{templateId}/MergedText/{entityTypeCode}/{entityId}", "templateId", templateId.ToString("B"));
            path = ReplaceValue(path, "entityTypeCode", entityTypeCode);
            return Get<string>(ReplaceValue(path, "entityId", entityId.ToString("B")));
        }

        /// <summary>Sends a text (SMS) message; like PostSecureMessage, returns the stored id or Guid.Empty.</summary>
        public Guid PostSMSSecureMessage(SecureMessageSMSPost smsMessage)
        {
            return Post<Guid>("/dapi/SecureMessages/SMS", smsMessage);
        }

        /// <summary>Marks the dto's messages read (unread = false) or unread again (unread = true).</summary>
        public SecureMessageReadUnread PostSecureMessageReadUnread(ReadUnreadDto dto, bool unread)
        {
            // Both routes take the same dto as the body; only the path differs.
            return Post<SecureMessageReadUnread>(unread ? "/dapi/SecureMessages/Unread" : "/dapi/SecureMessages/Read", dto);
        }
        #endregion
    }
}
