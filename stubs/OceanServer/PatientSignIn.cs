// Stands in for the server's PatientSignIn area (notes/server.md §2.10, JSON): each location's
// sign-in screen (seed "SignInOptions"), the day's appointments not yet signed in, and signing in
// from the list, by name and birthday typed in, or by the patient's QR code (the patient's ID).
// Signing in marks today's appointment at the location (column "SignedIn"). The replies are
// RequestResponse2 messages in the codes the app translates: ALREADY (signed in before),
// PROMPTBD (ask for the birthday), WRONGBIRTHDAY, BDAYCDDAY / BDAYCDDAYS:n (birthday countdown),
// APPOINTMENTID:id (the appointment signed in for); other messages are shown as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel;
using MineVik.DataModel.PatientSignIn;

namespace OceanServer
{
    public static class PatientSignIn
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/PatientSignIn/GetPracticeLocationSignInOptionsByLocID", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject options = store.Rows("SignInOptions").FirstOrDefault(o => Rows.Same(o["LocationID"], Wire.Query(c, "locId")));
                    return Wire.Json(options == null ? null : Rows.As<LocationSignInOptions>(options));
                }
            });

            app.MapGet("/PatientSignIn/GetListOfAppointments", (HttpContext c, Store store) =>
            {
                string[] locations = (Wire.Query(c, "locIDs") ?? string.Empty).Split(',');
                DateTime day = Rows.Date(Wire.Query(c, "day")).Date;
                lock (store.Sync)
                    return Wire.Json(store.Rows("Appointments")
                        .Where(a => locations.Any(l => Rows.Same(a["LocationID"], l)) && Rows.Date(a["Start"]).Date == day && a["SignedIn"] == null)
                        .OrderBy(a => Rows.Date(a["Start"]))
                        .Select(a =>
                        {
                            JsonObject patient = Images.Patient(store, (string)a["PatientID"]);
                            string[] name = ((string)patient["IndexName"]).Split(", ");
                            return new PatientSignInAppointment
                            {
                                AppointmentID = Guid.Parse(Rows.Id((string)a["AppointmentID"])), AppointmentTime = Rows.Date(a["Start"]),
                                PatientID = Guid.Parse(Rows.Id((string)patient["PersonID"])), FullName = (string)patient["Name"],
                                LastName = name[0], FirstName = name.Length > 1 ? name[1] : string.Empty, PatientBirthdate = Rows.Date(patient["BirthDate"])
                            };
                        }).ToList());
            });

            app.MapGet("/PatientSignIn/SignInPatientFromList", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(SignIn(store, Images.Patient(store, Wire.Query(c, "patientId")), Wire.Query(c, "locationId"), Wire.Query(c, "appointmentId")));
            });

            // A name (as written, "Last, First" or the name the patient is called by) of a patient
            // with an appointment here today; the birthday is asked for, then checked by month and
            // day (the kiosk's birthday popup picks no year).
            app.MapGet("/PatientSignIn/SignInPatientFromKeyboard", (HttpContext c, Store store) =>
            {
                string name = (Wire.Query(c, "patientName") ?? string.Empty).Trim();
                DateTime birthday = Rows.Date(Wire.Query(c, "birthday")).Date;
                lock (store.Sync)
                {
                    List<JsonObject> patients = store.Rows("Patients").Where(p => Today(store, p, Wire.Query(c, "locationId")).Any()
                        && new[] { (string)p["Name"], (string)p["IndexName"], p["Called"] + " " + ((string)p["IndexName"]).Split(", ")[0] }.Contains(name, StringComparer.OrdinalIgnoreCase)).ToList();
                    if (patients.Count == 0)
                        return Wire.Json(Reply(false, "We could not find an appointment for " + name + " today. Please see the front desk."));
                    if (birthday.Year <= 1)
                        return Wire.Json(Reply(false, "PROMPTBD"));
                    JsonObject patient = patients.FirstOrDefault(p => Rows.Date(p["BirthDate"]) is DateTime born && born.Month == birthday.Month && born.Day == birthday.Day);
                    return Wire.Json(patient == null ? Reply(false, "WRONGBIRTHDAY") : SignIn(store, patient, Wire.Query(c, "locationId"), null));
                }
            });

            app.MapGet("/PatientSignIn/SignInPatientFromQRCode", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject patient = Images.Patient(store, Wire.Query(c, "qrCode"));
                    return Wire.Json(patient == null ? Reply(false, "This QR code does not belong to a patient of the practice.") : SignIn(store, patient, Wire.Query(c, "locationId"), null));
                }
            });
        }

        /// <summary>The patient's appointments at the location today.</summary>
        static IEnumerable<JsonObject> Today(Store store, JsonObject patient, string locationId)
        {
            return store.Rows("Appointments").Where(a => Rows.Same(a["PatientID"], (string)patient["PersonID"]) && Rows.Same(a["LocationID"], locationId) && Rows.Date(a["Start"]).Date == DateTime.Today);
        }

        /// <summary>
        /// Signs the patient in for the appointment named, or else for the first of the day not
        /// signed in yet.
        /// </summary>
        static RequestResponse2 SignIn(Store store, JsonObject patient, string locationId, string appointmentId)
        {
            List<JsonObject> today = patient == null ? new List<JsonObject>() : Today(store, patient, locationId).OrderBy(a => Rows.Date(a["Start"])).ToList();
            JsonObject appointment = string.IsNullOrEmpty(appointmentId) ? today.FirstOrDefault(a => a["SignedIn"] == null) : today.FirstOrDefault(a => Rows.Same(a["AppointmentID"], appointmentId));
            if (appointment == null || appointment["SignedIn"] != null)
                return today.Count > 0 ? Reply(false, "ALREADY") : Reply(false, "There is no appointment to sign in for today. Please see the front desk.");
            appointment["SignedIn"] = DateTime.Now.ToString("s");
            List<string> messages = new List<string>
            {
                "Thank you, " + patient["Called"] + ". You are signed in for your " + Rows.Date(appointment["Start"]).ToString("h:mm tt") + " appointment.",
                "APPOINTMENTID:" + Rows.Id((string)appointment["AppointmentID"])
            };
            DateTime born = Rows.Date(patient["BirthDate"]);
            DateTime birthday = born.AddYears(DateTime.Today.Year - born.Year);
            int days = (int)((birthday < DateTime.Today ? birthday.AddYears(1) : birthday) - DateTime.Today).TotalDays;
            if (days == 1)
                messages.Add("BDAYCDDAY");
            else if (days > 1 && days <= 7)
                messages.Add("BDAYCDDAYS:" + days);
            return Reply(true, messages.ToArray());
        }

        static RequestResponse2 Reply(bool result, params string[] messages)
        {
            return new RequestResponse2 { Result = result, Messages = messages.Select(m => new RequestResponse2.Message { MessageStr = m }).ToList() };
        }
    }
}
