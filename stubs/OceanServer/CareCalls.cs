// Stands in for the server's CareCalls area (notes/server.md §2.5): the care calls (seed
// "CareCalls": the patient called about, when, status, assigned employee and the number to call,
// as its owner's PersonID and the number) joined to the patients, employees, phone numbers and
// relationships of the seed; the numbers to reach a patient by (the patient's own and those of the
// people related to them). Saving a call stores its status and notes. Names, numbers and notes go
// out encrypted, notes come in encrypted (§1.7).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core.CareCalls;
using MineVik.Utility;

namespace OceanServer
{
    public static class CareCalls
    {
        const string Namespace = "http://www.vendor.example";

        /// <summary>The record type code of each person table, as the client's GetRecordTypeFromEntityType names them.</summary>
        static readonly Dictionary<string, string> RecordTypes = new Dictionary<string, string>
        {
            ["Patients"] = "pat", ["BillingParties"] = "bill", ["Doctors"] = "doc", ["Employees"] = "emp", ["Persons"] = "pers"
        };

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/CareCalls/GetCareCallPhoneNumbers", (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string recId = Wire.Query(c, "recID");
                lock (store.Sync)
                {
                    // Whom to call: the record itself, then the people related to it.
                    IEnumerable<(string PersonID, string Relationship)> people = new[] { (recId, "Self") }
                        .Concat(store.Rows("Relationships").Where(r => Rows.Same(r["PersonID"], recId)).Select(r => ((string)r["RelatedID"], (string)r["Description"])));
                    return Wire.Xml(people.SelectMany(p =>
                    {
                        (JsonObject person, string type) = Person(store, p.PersonID);
                        return person == null ? Enumerable.Empty<CareCallPhoneNumber>() : store.Rows("PhoneNumbers").Where(n => Rows.Same(n["PersonID"], p.PersonID)).Select(n => new CareCallPhoneNumber
                        {
                            EntityID = recId, EntityTypeCode = Wire.Query(c, "recType"),
                            PhoneEntityID = (string)person["PersonID"], PhoneEntityTypeCode = type, PhoneEntityRelationship = p.Relationship,
                            PhoneEntityName = SessionCrypto.Encrypt(client, (string)person["Name"]),
                            PhoneEntityIndexName = SessionCrypto.Encrypt(client, (string)person["IndexName"]),
                            PhoneNumber = SessionCrypto.Encrypt(client, (string)n["Number"]),
                            PhoneType = (string)n["Description"], UseForSMS = (bool?)n["UseForSMS"] == true
                        });
                    }).ToList());
                }
            });

            // Calls dated in [StartDate, EndDate), of a status (or all), about a kind of record,
            // assigned to an employee, to none ("Unassigned") or to anyone (any other text).
            app.MapGet("/CareCalls/GetCareCalls", (HttpContext c, Store store) =>
            {
                DateTime start = Rows.Date(Wire.Query(c, "StartDate")), end = Rows.Date(Wire.Query(c, "EndDate"));
                eCareCallStatus status = (eCareCallStatus)int.Parse(Wire.Query(c, "CareCallStatus"));
                string recType = (eRecType)int.Parse(Wire.Query(c, "RecType")) == eRecType.Patient ? "pat" : null;
                string assigned = Wire.Query(c, "AssignedEmpID");
                lock (store.Sync)
                    return Wire.Xml(store.Rows("CareCalls")
                        .Where(r => Rows.Date(r["Start"]).Date >= start && Rows.Date(r["Start"]).Date < end)
                        .Where(r => status == eCareCallStatus.All || Enum.Parse<eCareCallStatus>((string)r["CareCallStatus"]) == status)
                        .Where(r => (string)r["RecType"] == recType)
                        .Where(r => Guid.TryParse(assigned?.Trim('{', '}'), out _) ? Rows.Same(r["AssignedEmpID"], assigned)
                            : assigned != "Unassigned" || string.IsNullOrEmpty((string)r["AssignedEmpID"]))
                        .OrderBy(r => Rows.Date(r["Start"]))
                        .Select(r => Info(store, store.Client(c), r)).ToArray());
            });

            app.MapGet("/CareCalls/GetCareCall", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject call = store.Rows("CareCalls").FirstOrDefault(r => Rows.Same(r["ID"], Wire.Query(c, "careCallID")));
                    return call == null ? Wire.Text(string.Empty) : Xml(Info(store, store.Client(c), call));
                }
            });

            app.MapPost("/CareCalls/SetCareCall", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                CareCall sent = SerializationHelpers.DeserializeObjectFromXmlString<CareCall>(await Rows.Body(c), Namespace, null);
                lock (store.Sync)
                {
                    JsonObject call = store.Rows("CareCalls").FirstOrDefault(r => Rows.Same(r["ID"], sent?.ID));
                    if (call == null)
                        return Wire.Text(string.Empty);
                    call["CareCallStatus"] = sent.CareCallStatus.ToString();
                    call["Notes"] = string.IsNullOrEmpty(sent.Notes) ? string.Empty : SessionCrypto.Decrypt(client, sent.Notes);
                    call["DateCareCallStatusChanged"] = sent.DateCareCallStatusChanged.ToString("s");
                    call["DateUpdated"] = sent.DateUpdated.ToString("s");
                    call["UpdatedByEmpID"] = sent.UpdatedByEmpID;
                    return Xml(Info(store, client, call));
                }
            });
        }

        static IResult Xml(CareCallInfo info)
        {
            return Results.Text(SerializationHelpers.SerializeObjectToXmlString(info, null, string.Empty, Namespace), "text/xml", Encoding.UTF8);
        }

        /// <summary>A person of any kind by ID, with the code of its kind.</summary>
        static (JsonObject, string) Person(Store store, string id)
        {
            return RecordTypes.Select(t => (store.Rows(t.Key).FirstOrDefault(p => Rows.Same(p["PersonID"], id)), t.Value)).FirstOrDefault(p => p.Item1 != null);
        }

        /// <summary>A call joined to its patient, the number's owner and the assigned employee.</summary>
        static CareCallInfo Info(Store store, Client client, JsonObject call)
        {
            Func<string, string> encrypt = text => string.IsNullOrEmpty(text) ? text : SessionCrypto.Encrypt(client, text);
            JsonObject patient = Person(store, (string)call["RecID"]).Item1;
            (JsonObject owner, string ownerType) = Person(store, (string)call["PhonePersonID"]);
            JsonObject number = store.Rows("PhoneNumbers").FirstOrDefault(n => Rows.Same(n["PersonID"], (string)call["PhonePersonID"]) && (string)n["Number"] == (string)call["PhoneNumber"]);
            JsonObject assigned = Person(store, (string)call["AssignedEmpID"]).Item1;
            return new CareCallInfo
            {
                ID = (string)call["ID"], RecID = (string)call["RecID"], RecType = (string)call["RecType"], CareCallTypeID = (string)call["CareCallTypeID"],
                CareCallDate = Rows.Date(call["Start"]), CareCallStatus = Enum.Parse<eCareCallStatus>((string)call["CareCallStatus"]),
                DateCareCallStatusChanged = Rows.Date(call["DateCareCallStatusChanged"]), DateUpdated = Rows.Date(call["DateUpdated"]),
                EnteredByEmpID = (string)call["EnteredByEmpID"], UpdatedByEmpID = (string)call["UpdatedByEmpID"],
                IndexName = encrypt((string)patient?["IndexName"]), Notes = encrypt((string)call["Notes"]),
                PhoneNumber = encrypt((string)call["PhoneNumber"]), PhonePersonName = (string)owner?["Name"], PhonePersonType = ownerType,
                PhonePersonRelation = Rows.Same(call["PhonePersonID"], (string)call["RecID"]) ? "Self"
                    : (string)store.Rows("Relationships").FirstOrDefault(r => Rows.Same(r["PersonID"], (string)call["RecID"]) && Rows.Same(r["RelatedID"], (string)call["PhonePersonID"]))?["Description"],
                PhoneNumberType = (string)number?["Description"], PhoneUseForSMS = (bool?)number?["UseForSMS"] == true,
                AssignedEmployeeName = (string)assigned?["Name"]
            };
        }
    }
}
