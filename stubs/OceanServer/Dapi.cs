// Stands in for the server's "dapi" routes of secure messaging and treatment notes (notes/server.md
// §2.13, 001 SecureMessageProxy and TreatmentCardProxy), JSON both ways: message threads with
// patients, billing parties, doctors and employees (seed "SecureMessages": sender and recipient by
// ID and type code, text, when sent, secure message or text, when read; a message from the person
// has no recipient), the message groups (seed "SecureMessageGroups": the inbox holds the threads with
// unread messages, each other group the threads of one record type), what a chat's header shows of
// its person (name, age, the numbers that take texts, specialties, next appointment; secure
// messages only for people with a portal account, seed "PortalAccounts"), the message rules (seed
// "SecureMessageRules"), the text templates (seed "SMSTemplates") merged with the person's names,
// and a patient's treatment notes (seed "PatientTreatmentNotes"). A message sent is stored (a secure
// one only to a portal account, a text only to one of the person's texting numbers) and read back;
// read and unread marks are kept. Attachments are not served.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.SecureMessage;
using Newtonsoft.Json;

namespace OceanServer
{
    public static class Dapi
    {
        static readonly Dictionary<string, string> People = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pat"] = "Patients", ["bill"] = "BillingParties", ["doc"] = "Doctors", ["emp"] = "Employees"
        };

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/dapi/SecureMessageRules", (Store store) => Results.Text(Images.Rows(store, "SecureMessageRules")[0].ToJsonString(), "application/json", Encoding.UTF8));

            app.MapGet("/dapi/SecureMessageGroups/{employeeId}", (Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(store.Rows("SecureMessageGroups").Select(g => new SecureMessageGroup
                    {
                        Id = Guid.Parse((string)g["Id"]), Index = (int)g["Index"], Name = (string)g["Name"], UnreadCount = Threads(store, g).Sum(t => t.Unread)
                    }).ToList());
            });

            app.MapGet("/dapi/SecureMessageGroups/{employeeId}/{groupId}/Entities", (string groupId, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject group = store.Rows("SecureMessageGroups").FirstOrDefault(g => Rows.Same(g["Id"], groupId));
                    return group == null ? Wire.Text(string.Empty) : Wire.Json(new SecureMessageGroupResult
                    {
                        GroupId = Guid.Parse((string)group["Id"]),
                        Groups = Threads(store, group).Select(t => new SecureMessageGroupEntity
                        {
                            GroupId = Guid.Parse((string)group["Id"]), EntityId = t.Id, DisplayName = t.Name, RecordTypeCode = t.Type, DateUpdated = t.Last, UnreadCount = t.Unread, IsActive = true
                        }).ToList()
                    });
                }
            });

            app.MapGet("/dapi/SecureMessages/UnreadCount/{employeeId}", (Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(store.Rows("SecureMessages").Count(Unread));
            });

            // Templates whose description holds the search text; page and pageSize page them.
            app.MapGet("/dapi/SMSTemplates", (HttpContext c, Store store) =>
            {
                string search = Wire.Query(c, "search") ?? string.Empty;
                IEnumerable<JsonObject> templates = Images.Rows(store, "SMSTemplates").Where(t => ((string)t["Description"]).Contains(search, StringComparison.OrdinalIgnoreCase)
                    && (Wire.Query(c, "activeOnly") != "True" || (bool)t["IsActive"]));
                int size = Int(c, "pageSize", 0);
                if (size > 0)
                    templates = templates.Skip((Int(c, "page", 1) - 1) * size).Take(size);
                return Wire.Json(templates.Select(Rows.As<SMSTemplate>).ToList());
            });

            // Greeting and body, {Called} and {Name} the person's, {Practice} the practice's name.
            app.MapGet("/dapi/SMSTemplates/{templateId}/MergedText/{type}/{id}", (string templateId, string type, string id, Store store) =>
            {
                JsonObject template = Images.Rows(store, "SMSTemplates").FirstOrDefault(t => Rows.Same(t["Id"], templateId));
                JsonObject person = Person(store, type, id);
                if (template == null || person == null)
                    return Wire.Text(string.Empty);
                return Wire.Json(((string)template["Greeting"] + " " + (string)template["Body"]).Replace("{Called}", (string)person["Called"])
                    .Replace("{Name}", (string)person["Name"]).Replace("{Practice}", (string)store.Server["WatermarkName"]));
            });

            app.MapGet("/dapi/SecureMessages/{type}/{id}/ThreadInfo", (string type, string id, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject person = Person(store, type, id);
                    if (person == null)
                        return Wire.Text(string.Empty);
                    JsonObject portal = store.Rows("PortalAccounts").FirstOrDefault(p => Rows.Same(p["PersonID"], id));
                    DateTime born = Rows.Date(person["BirthDate"]);
                    return Wire.Json(new EntityThreadInfo
                    {
                        EntityTypeCode = type.ToLower(), Id = Guid.Parse(id), DisplayName = (string)person["Name"],
                        Age = born == DateTime.MinValue ? string.Empty : Age(born).ToString(),
                        IsSecureEnabled = portal != null, HasLoggedIn = portal != null && (bool)portal["HasLoggedIn"],
                        LastPhoneId = Thread(store, id).Where(m => m["PhoneNumberId"] != null).OrderBy(Sent).Select(m => (Guid?)Guid.Parse((string)m["PhoneNumberId"])).LastOrDefault(),
                        PhoneNumbers = Texting(store, id).Select(n => new PhoneNumberPersonDto
                        {
                            PersonName = (string)person["Name"], PhoneNumber = (string)n["Number"], PhoneId = PhoneId(n), PhoneTypeDisplay = (string)n["Description"]
                        }).ToList(),
                        SpecialtySelections = Patients(store, type, id, person).SelectMany(p => store.Rows("PatientSpecialties").Where(s => Rows.Same(s["PatientID"], (string)p["PersonID"])).Select(s => new SpecialtySelectionDto
                        {
                            DisplayName = (type.ToLower() == "bill" ? (string)p["Called"] + " - " : string.Empty) + (string)s["specialtyDescr"],
                            SpecialtyId = int.Parse((string)s["specialtyID"]), PatientId = Guid.Parse((string)p["PersonID"]),
                            ProviderName = (string)s["ProviderName"], LocationName = (string)s["ProviderLocName"],
                            RecallDate = s["patRecallDate"] == null ? (DateTime?)null : Rows.Date(s["patRecallDate"]),
                            StatusName = (string)(s["statDescription"] ?? p["statDescription"]),
                            StatusColorForeground = (string)(s["statForeColor"] ?? p["statForeColor"]) ?? "#000000",
                            StatusColorBackground = (string)(s["statBackColor"] ?? p["statBackColor"]) ?? "#FFFFFF",
                            SpecialtyColorForeground = "#FFFFFF", SpecialtyColorBackground = (string)s["BackColor"]
                        })).ToList(),
                        NextAppointmentSelections = store.Rows("Appointments").Where(a => Patients(store, type, id, person).Any(p => Rows.Same(a["PatientID"], (string)p["PersonID"])) && Rows.Date(a["Start"]) > DateTime.Now)
                            .OrderBy(a => Rows.Date(a["Start"])).Take(1).Select(a => new NextAppointmentSelectionDto
                            {
                                PatientId = Guid.Parse((string)a["PatientID"]), AppointmentId = Guid.Parse((string)a["AppointmentID"]), NextDate = Rows.Date(a["Start"])
                            }).ToList()
                    });
                }
            });

            // A page of the thread's messages sent in (sinceDateTime, beforeDateTime) (UTC, in the
            // invariant culture's format), newest page first, each page oldest first.
            app.MapGet("/dapi/SecureMessages/{type}/{id}", (HttpContext c, string id, Store store) =>
            {
                DateTime? since = Utc(Wire.Query(c, "sinceDateTime")), before = Utc(Wire.Query(c, "beforeDateTime"));
                int size = Int(c, "pageSize", 0);
                lock (store.Sync)
                {
                    IEnumerable<JsonObject> messages = Thread(store, id).Where(m => (since == null || Sent(m) > since) && (before == null || Sent(m) < before)
                        && (Wire.Query(c, "unreadOnly") != "True" || Unread(m))).OrderByDescending(Sent);
                    if (size > 0)
                        messages = messages.Skip((Int(c, "page", 1) - 1) * size).Take(size);
                    return Wire.Json(messages.Reverse().Select(m => new SecureMessage
                    {
                        Id = Guid.Parse((string)m["Id"]), RecipientId = Id(m["RecipientId"]), RecipientTypeCode = (string)m["RecipientTypeCode"],
                        SenderId = Id(m["SenderId"]), SenderTypeCode = (string)m["SenderTypeCode"], Text = (string)m["Text"], Sent = Sent(m),
                        IsSecureMessage = (bool)m["IsSecureMessage"], IsMarkedUnread = (bool?)m["IsMarkedUnread"] == true, IsActive = true,
                        Read = m["Read"] == null ? (DateTime?)null : DateTime.Parse((string)m["Read"]).ToUniversalTime()
                    }).ToList());
                }
            });

            app.MapPost("/dapi/SecureMessages", async (HttpContext c, Store store) =>
            {
                SecureMessagePost post = JsonConvert.DeserializeObject<SecureMessagePost>(await Rows.Body(c));
                lock (store.Sync)
                    return Wire.Json(store.Rows("PortalAccounts").Any(p => Rows.Same(p["PersonID"], post.RecipientId.ToString())) ? Add(store, post, true, null) : Guid.Empty);
            });

            app.MapPost("/dapi/SecureMessages/SMS", async (HttpContext c, Store store) =>
            {
                SecureMessageSMSPost post = JsonConvert.DeserializeObject<SecureMessageSMSPost>(await Rows.Body(c));
                lock (store.Sync)
                    return Wire.Json(Texting(store, post.RecipientId.ToString()).Any(n => PhoneId(n) == post.PhoneNumberId) ? Add(store, post, false, post.PhoneNumberId) : Guid.Empty);
            });

            foreach ((string route, bool unread) in new[] { ("Read", false), ("Unread", true) })
                app.MapPost("/dapi/SecureMessages/" + route, async (HttpContext c, Store store) =>
                {
                    ReadUnreadDto marks = JsonConvert.DeserializeObject<ReadUnreadDto>(await Rows.Body(c));
                    lock (store.Sync)
                    {
                        List<JsonObject> messages = store.Rows("SecureMessages").Where(m => marks.MessageIds.Keys.Any(k => Rows.Same(m["Id"], k.ToString()))).ToList();
                        foreach (JsonObject message in messages)
                        {
                            message["IsMarkedUnread"] = unread;
                            if (!unread)
                                message["Read"] = DateTime.UtcNow.ToString("o");
                        }
                        return Wire.Json(new SecureMessageReadUnread { Success = messages.Count == marks.MessageIds.Count, MessageIds = marks.MessageIds.Keys.ToList() });
                    }
                });

            app.MapGet("/dapi/PatientTreatmentNotes/{patientId}", (string patientId, Store store) =>
            {
                JsonObject notes = Images.Rows(store, "PatientTreatmentNotes").FirstOrDefault(n => Rows.Same(n["PatientID"], patientId));
                return notes == null ? Wire.Text(string.Empty) : Wire.Json((string)notes["Notes"]);
            });
        }

        static JsonObject Person(Store store, string type, string id)
        {
            lock (store.Sync)
                return People.TryGetValue(type, out string table) ? store.Rows(table).FirstOrDefault(p => Rows.Same(p["PersonID"], id)) : null;
        }

        /// <summary>The patients a thread's specialties and appointments are of: the patient, or a billing party's patients.</summary>
        static IEnumerable<JsonObject> Patients(Store store, string type, string id, JsonObject person)
        {
            return type.ToLower() == "pat" ? new[] { person }
                : type.ToLower() == "bill" ? store.Rows("Patients").Where(p => person["PatientIDs"].AsArray().Any(i => Rows.Same(i, (string)p["PersonID"]))) : Enumerable.Empty<JsonObject>();
        }

        /// <summary>The person's numbers that take texts.</summary>
        static IEnumerable<JsonObject> Texting(Store store, string id)
        {
            return store.Rows("PhoneNumbers").Where(n => Rows.Same(n["PersonID"], id) && (bool?)n["UseForSMS"] == true);
        }

        /// <summary>A number's ID, made from its owner and the number.</summary>
        static Guid PhoneId(JsonObject number)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Rows.Id((string)number["PersonID"]) + "|" + (string)number["Number"])));
        }

        /// <summary>The messages to or from the person.</summary>
        static IEnumerable<JsonObject> Thread(Store store, string id)
        {
            return store.Rows("SecureMessages").Where(m => Rows.Same(m["RecipientId"] ?? m["SenderId"], id));
        }

        /// <summary>The threads of a group: those of its record type, or (the inbox) those with unread messages.</summary>
        static IEnumerable<(Guid Id, string Type, string Name, DateTime Last, int Unread)> Threads(Store store, JsonObject group)
        {
            return store.Rows("SecureMessages").GroupBy(m => Rows.Id((string)(m["RecipientId"] ?? m["SenderId"])))
                .Select(t =>
                {
                    string type = (string)(t.First()["RecipientTypeCode"] ?? t.First()["SenderTypeCode"]);
                    return (Guid.Parse(t.Key), type, (string)Person(store, type, t.Key)?["Name"], t.Max(Sent), t.Count(Unread));
                })
                .Where(t => group["RecordTypeCode"] == null ? t.Item5 > 0 : string.Equals((string)group["RecordTypeCode"], t.type, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(t => t.Item4);
        }

        static bool Unread(JsonObject message)
        {
            return message["RecipientId"] == null && (message["Read"] == null || (bool?)message["IsMarkedUnread"] == true);
        }

        static DateTime Sent(JsonObject message)
        {
            return DateTime.Parse((string)(message["Sent"] ?? message["Start"])).ToUniversalTime();
        }

        static Guid Add(Store store, SecureMessageBase post, bool secure, Guid? phoneId)
        {
            Guid id = post.Id ?? Guid.NewGuid();
            store.Rows("SecureMessages").Add(new JsonObject
            {
                ["Id"] = id.ToString("B"), ["RecipientId"] = post.RecipientId?.ToString("B"), ["RecipientTypeCode"] = post.RecipientTypeCode,
                ["SenderId"] = post.SenderId?.ToString("B"), ["SenderTypeCode"] = post.SenderTypeCode, ["Text"] = post.Text,
                ["Sent"] = DateTime.UtcNow.ToString("o"), ["IsSecureMessage"] = secure, ["PhoneNumberId"] = phoneId?.ToString("B")
            });
            return id;
        }

        static int Age(DateTime born)
        {
            int age = DateTime.Today.Year - born.Year;
            return born.Date > DateTime.Today.AddYears(-age) ? age - 1 : age;
        }

        static Guid? Id(JsonNode value)
        {
            return value == null ? (Guid?)null : Guid.Parse((string)value);
        }

        /// <summary>A query date the client wrote in the invariant culture from a UTC time.</summary>
        static DateTime? Utc(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : (DateTime?)null;
        }

        static int Int(HttpContext c, string name, int otherwise)
        {
            return int.TryParse(Wire.Query(c, name), out int value) ? value : otherwise;
        }
    }
}
