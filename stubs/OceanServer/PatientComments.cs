// Stands in for the server's PatientComments and PatientSpecialty areas (notes/server.md §2.9, all
// JSON): a patient's comments (rows of "PatientComments" in the shape of PatientCommentView) with
// their types, the billing parties and insurance policies a comment may name ("B" or "P" and the
// record's ID), and the patient's specialties, each with its own status, provider and location.
// Comments the client adds, changes or removes are written to the rows; those made on a financial
// or treatment screen can't be changed here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.Patients;
using Newtonsoft.Json;

namespace OceanServer
{
    public static class PatientComments
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/PatientComments/GetPatientCommentsViewsByPatID", (HttpContext c, Store store) => Wire.Json(Images.Rows(store, "PatientComments")
                .Where(r => Images.SameID(r["PatID"], Wire.Query(c, "patId"))).Select(r =>
                {
                    PatientCommentView comment = JsonConvert.DeserializeObject<PatientCommentView>(r.ToJsonString());
                    comment.BillingPartyOrPolicyID = comment.BillID != null ? Key("B", comment.BillID.ToString()) : comment.PinsID != null ? Key("P", comment.PinsID.ToString()) : null;
                    comment.IsEditable = comment.PcIsFinancial == 0 && comment.PcIsTreatment == 0;
                    return comment;
                }).OrderByDescending(r => r.PcDate)));

            app.MapGet("/PatientComments/GetAllPatientCommentTypes", (Store store) => Wire.Json(Images.Rows(store, "PatientCommentTypes").Select(r => JsonConvert.DeserializeObject<PatientCommentType>(r.ToJsonString()))));

            app.MapGet("/PatientComments/GetPatientBillingPartiesByPatientId", (HttpContext c, Store store) =>
                Wire.Json(BillingParties(store, Wire.Query(c, "patId")).Select(b => new { PatID = Wire.Query(c, "patId"), BillID = (string)b["PersonID"], Name = (string)b["Name"] })));

            app.MapGet("/PatientComments/GetPatientBillingPartiesAndPolicies", (HttpContext c, Store store) => Wire.Json(
                BillingParties(store, Wire.Query(c, "patId")).Select(b => new BillingPartyOrPolicy { billingPartyOrPolicyID = Key("B", (string)b["PersonID"]), billingPartyOrPolicyDescr = (string)b["Name"] })
                .Concat(Images.Rows(store, "InsurancePolicies").Where(p => Images.SameID(p["PatientID"], Wire.Query(c, "patId")))
                    .Select(p => new BillingPartyOrPolicy { billingPartyOrPolicyID = Key("P", (string)p["PolicyID"]), billingPartyOrPolicyDescr = (string)p["Description"] }))));

            // A comment with an empty PcID is new; IsRemoved removes it; otherwise it is replaced.
            app.MapPost("/PatientComments/AddOrUpdateOrDeletePatientComment", async (HttpContext c, Store store) =>
            {
                PatientCommentView comment = JsonConvert.DeserializeObject<PatientCommentView>(await new StreamReader(c.Request.Body).ReadToEndAsync());
                lock (store.Sync)
                {
                    List<JsonObject> comments = store.Rows("PatientComments");
                    JsonObject existing = comments.FirstOrDefault(r => Images.SameID(r["PcID"], comment.PcID.ToString()));
                    bool known = Images.Patient(store, comment.PatID.ToString()) != null && store.Rows("PatientCommentTypes").Any(t => Images.SameID(t["PctID"], comment.PctID.ToString()));
                    if (!known || (comment.PcID != Guid.Empty && (existing == null || ((int?)existing["PcIsFinancial"] ?? 0) != 0 || ((int?)existing["PcIsTreatment"] ?? 0) != 0)))
                        return Wire.Json(false);
                    comments.Remove(existing);
                    if (comment.IsRemoved)
                        return Wire.Json(true);
                    if (comment.PcID == Guid.Empty)
                        comment.PcID = Guid.NewGuid();
                    JsonObject row = JsonNode.Parse(JsonConvert.SerializeObject(comment)).AsObject();
                    foreach (string transient in new[] { "IsEditable", "IsDirty", "IsRemoved", "BillingPartyOrPolicyID" })
                        row.Remove(transient);
                    comments.Add(row);
                }
                return Wire.Json(true);
            });

            app.MapGet("/PatientSpecialty/GetPatientSpecialtiesByPatId", (HttpContext c, Store store) => Wire.Json(Specialties(store, Wire.Query(c, "patId")).Select(s => new PatientSpecialty
            {
                specialtyID = (string)s["specialtyID"], specialtyDescr = (string)s["specialtyDescr"], SpecialtyCode = (string)s["SpecialtyCode"], BackColor = WindowsColor(s["BackColor"])
            })));

            // The patient as seen by one specialty: its status, dates, provider and location over
            // the patient's own.
            app.MapGet("/PatientSpecialty/GetPatientInfoByPatientSpecialtyId", (HttpContext c, Store store) =>
            {
                JsonObject patient = Images.Patient(store, Wire.Query(c, "patId"));
                JsonObject specialty = Specialties(store, Wire.Query(c, "patId")).FirstOrDefault(s => (string)s["specialtyID"] == Wire.Query(c, "stId"));
                if (patient == null || specialty == null)
                    return Wire.Text(string.Empty);
                Func<string, JsonNode> value = name => specialty[name] ?? patient[name];
                return Wire.Json(new Patient
                {
                    ID = (string)patient["PersonID"], Name = (string)patient["Name"], Called = (string)patient["Called"], IndexName = (string)patient["IndexName"],
                    BirthDate = Date(patient["BirthDate"]), Gender = (string)patient["Gender"], OtherID = (string)patient["patOtherID"],
                    DefaultEmail = (string)patient["DefaultEmail"] ?? string.Empty, DefaultPhoneNumber = (string)patient["DefaultPhoneNumber"] ?? string.Empty,
                    Address = new MineVik.DataModel.Entities.Address
                    {
                        Street = (string)patient["Street"], City = (string)patient["City"], State = (string)patient["State"], PostalCode = (string)patient["PostalCode"], Country = (string)patient["Country"]
                    },
                    StatusDescription = (string)value("statDescription"), StatusBackColor = WindowsColor(value("statBackColor")), StatusForeColor = WindowsColor(value("statForeColor")),
                    StatusStartDate = Date(value("patStartDate")), DebandDate = Date(value("patDebandDate")), EstimatedCompletionDate = Date(value("patEstimatedCompletionDate")),
                    TreatmentMonths = (int?)value("patTreatmentMonths") ?? 0, RecallDate = Date(value("patRecallDate")), RecallDescription = (string)value("patRecallDescription"),
                    RecallApptTypeCode = (string)value("RecallApptTypeCode"), ProviderName = (string)value("ProviderName"), ProviderLocName = (string)value("ProviderLocName")
                });
            });
        }

        static IEnumerable<JsonObject> BillingParties(Store store, string patientId)
        {
            return Images.Rows(store, "BillingParties").Where(b => b["PatientIDs"].AsArray().Any(p => Images.SameID(p, patientId)));
        }

        static IEnumerable<JsonObject> Specialties(Store store, string patientId)
        {
            return Images.Rows(store, "PatientSpecialties").Where(s => Images.SameID(s["PatientID"], patientId));
        }

        /// <summary>"B" or "P" and the record's ID in braces, as the client splits it again.</summary>
        static string Key(string kind, string id)
        {
            return kind + Guid.Parse(id).ToString("B").ToUpper();
        }

        /// <summary>A "#RRGGBB" colour as the Windows value the client reads (0x00BBGGRR).</summary>
        static int WindowsColor(JsonNode color)
        {
            int rgb = color == null ? 0 : int.Parse(((string)color).TrimStart('#'), NumberStyles.HexNumber);
            return (rgb & 0xFF) << 16 | (rgb & 0xFF00) | (rgb >> 16 & 0xFF);
        }

        static DateTime Date(JsonNode value)
        {
            return DateTime.TryParse((string)value, out DateTime date) ? date : DateTime.MinValue;
        }
    }
}
