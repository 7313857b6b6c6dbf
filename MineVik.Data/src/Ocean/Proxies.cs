/*
 * Builds HTTP requests for schedule data over one Ocean connection and turns the replies into
 * model objects. ProxyBase substitutes URL-encoded values into "{name}" placeholders in a query
 * template. Each ScheduleProxy method then appends the query to Ocean.BaseURL, calls
 * Ocean.GetResponseString, and deserializes the reply only when it is non-empty; otherwise it
 * returns a default value. AddDayNote chooses between XML with encrypted note text and plain JSON
 * based on the session type, while the other methods always use JSON. Only AddDayNote and
 * GetICalendarForAppointment log and swallow errors and return their default.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Documents;

using MineVik.Utility;
using MineVik.DataModel.Schedule;
using System.Text;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Shared base for proxies that build query strings against one OceanBase connection.
    /// </summary>
    public abstract class ProxyBase
    {
        #region Properties
        
        /// <summary>
        /// Set once by the constructor and exposed read-only, so every request a derived proxy
        /// makes goes through this same connection and its session.
        /// </summary>
        OceanBase _Ocean;
        public OceanBase Ocean { get { return _Ocean; } }
        
        #endregion Properties

        protected ProxyBase(OceanBase ocean)
        {
            _Ocean = ocean;
        }

        /// <summary>
        /// Example: ReplaceValue("/x?id={id}", "id", "a b&amp;c") yields "/x?id=a+b%26c", because
        /// WebUtility.UrlEncode turns a space into '+' and '&amp;' into "%26". A null value makes
        /// UrlEncode return null, and Replace then removes the placeholder entirely.
        /// </summary>
        public string ReplaceValue(string query, string name, string value)
        {
            // Values are URL-encoded before substitution, so spaces and '&' cannot break the
            // query; every "{name}" occurrence is replaced.
            return query.Replace("{" + name + "}", WebUtility.UrlEncode(value));   
        }

        public string ReplaceValue(string query, string name, int value)
        {
            return ReplaceValue(query, name, value.ToString());
        }

        /// <summary>
        /// float.ToString() uses the current thread culture, so 1.5 is sent as "1.5" or "1,5"
        /// depending on that culture.
        /// </summary>
        public string ReplaceValue(string query, string name, float value)
        {
            return ReplaceValue(query, name, value.ToString());
        }

        public string ReplaceValue(string query, string name, DateTime value)
        {
            // Dates are sent as UTC strings so the server sees the same instant regardless of
            // device time zone.
            return ReplaceValue(query, name, DataHelpers.ToUTCTimeString(value));
        }
    }

    /// <summary>
    /// Wraps the schedule, appointment and light-bar endpoints. Every method builds its own URI
    /// from the shared Ocean connection and keeps no state between calls.
    /// </summary>
    public class ScheduleProxy : ProxyBase
    {
        public ScheduleProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        /// <summary>
        /// Returns false for a null note, an empty reply or any caught exception; otherwise it
        /// returns the boolean the server sent back.
        /// </summary>
        public bool AddDayNote(DayNote note)
        {
            bool result = false;

            try
            {
                if (note == null)
                {
                    return result;
                }

                string query = "/Schedule/AddDayNote";
                var uri = new Uri(Ocean.BaseURL + query);

                string body;
                // Ocean server sessions want the note text encrypted and Base64-encoded and the
                // body as XML; other sessions get plain JSON.
                if (Ocean.IsOceanServerSession())
                {
                    //Encrypt the text as needed.
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    // This overwrites the caller's note.Text with ciphertext; a caller reusing the
                    // object will see encrypted text.
                    note.Text = Convert.ToBase64String(crypto.EncryptData(Encoding.UTF8.GetBytes(note.Text)));
                }

                // The session type is tested again here, so the body format always matches the
                // branch that decided whether the text was encrypted.
                body = Ocean.IsOceanServerSession() ? SerializationHelpers.SerializeObjectToXmlString(note, false) : JsonConvert.SerializeObject(note);
                
                var responseBody = Ocean.GetResponseString(uri, body);

                if (!string.IsNullOrEmpty(responseBody))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        // The reply format follows the request format, so the parser must match
                        // the session type.
                        result = SerializationHelpers.DeserializeObjectFromXmlString<bool>(responseBody);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<bool>(responseBody);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        #region Schedule

        /// <summary>
        /// The server wraps the iCalendar text in a JSON string, so it is deserialized to unquote
        /// it. An empty reply or any error returns string.Empty.
        /// </summary>
        public string GetICalendarForAppointment(string appointmentId)
        {
            string result = string.Empty;

            try
            {
                string query = "/Schedule/GetICalendarForAppointment?appointmentId={appointmentId}";
                query = ReplaceValue(query, "appointmentId", appointmentId);

                var uri = new Uri(Ocean.BaseURL + query);
                var responseBody = Ocean.GetResponseString(uri);

                if (!string.IsNullOrEmpty(responseBody))
                {
                    result = JsonConvert.DeserializeObject<string>(responseBody);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Unlike the day-note call, this and the methods after it do not catch exceptions; network
        /// and JSON errors reach the caller.
        /// </summary>
        public bool ConfirmAppointment(string appointmentId)
        {
            bool confirmed = false;

            // The id goes into the path rather than the query string, but it is still encoded with
            // UrlEncode, so a space would become '+'.
            var query = "/dapi/Appointment/{appointmentId}/Confirm";
            query = ReplaceValue(query, "appointmentId", appointmentId);

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);
            if (!string.IsNullOrEmpty(responseBody))
            {
                // Returns false when the reply is empty. Otherwise the reply must be a JSON
                // boolean, or deserialization throws to the caller.
                confirmed = JsonConvert.DeserializeObject<bool>(responseBody);
            }

            return confirmed;
        }

        public List<Chair> GetChairs(string locationId, DateTime? scheduleDate)
        {
            // Returns null for an empty reply, so callers must tell null apart from an empty list.
            List<Chair> result = null;

            string query = "/dapi/Chairs?locationId={locationId}";
            query = ReplaceValue(query, "locationId", locationId);

            // With no date the server picks the day; the date is sent without a time-zone offset.
            if (scheduleDate.HasValue)
            {
                // The base query already contains '?', so the optional date is appended with '&'.
                query += "&scheduleDate={scheduleDate}";
                query = ReplaceValue(query, "scheduleDate", DataHelpers.ToUTCTimeStringNoOffset(scheduleDate.Value));
            }

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                result = JsonConvert.DeserializeObject<List<Chair>>(responseBody);
            }

            return result;
        }

        public List<ScheduleDay> GetScheduleDays(string locationId, DateTime startDate, DateTime endDate, bool includeAppointments, bool includeReservations)
        {
            List<ScheduleDay> result = null;

            // Example: locationId "L1" with a start and end date becomes
            // "/dapi/ScheduleDays/L1?startDate=...&endDate=...&includeAppointments=True&includeReservations=False"
            // after each placeholder is replaced in turn.
            string query = "/dapi/ScheduleDays/{locationId}?startDate={startDate}&endDate={endDate}&includeAppointments={includeAppointments}&includeReservations={includeReservations}";
            query = ReplaceValue(query, "locationId", locationId);
            // Both bounds are sent without offset; booleans go as "True"/"False" from
            // bool.ToString().
            query = ReplaceValue(query, "startDate", DataHelpers.ToUTCTimeStringNoOffset(startDate));
            query = ReplaceValue(query, "endDate", DataHelpers.ToUTCTimeStringNoOffset(endDate));
            query = ReplaceValue(query, "includeAppointments", includeAppointments.ToString());
            query = ReplaceValue(query, "includeReservations", includeReservations.ToString());

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                result = JsonConvert.DeserializeObject<List<ScheduleDay>>(responseBody);
            }

            return result;
        }

        public List<AppointmentType> GetAppointmentTypes(Guid? appointmentClassId)
        {
            List<AppointmentType> result = null;

            string query = "/dapi/AppointmentTypes";

            // With no class id the request has no query string and asks for all appointment types.
            if (appointmentClassId.HasValue)
            {
                // This is the first parameter on the path, so it starts with '?'. Guid.ToString()
                // gives the hyphenated 36-character form.
                query += "?appointmentClassId={appointmentClassId}";
                query = ReplaceValue(query, "appointmentClassId", appointmentClassId.Value.ToString());
            }

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                result = JsonConvert.DeserializeObject<List<AppointmentType>>(responseBody);
            }

            return result;
        }

        public List<AppointmentClass> GetAppointmentClasses(bool? includeAppointmentTypes)
        {
            List<AppointmentClass> result = null;

            string query = "/dapi/AppointmentClasses";

            // A null argument sends no parameter at all and leaves the default to the server,
            // unlike passing false.
            if (includeAppointmentTypes.HasValue)
            {
                query += "?includeAppointmentTypes={includeAppointmentTypes}";
                // includeAppointmentTypes.ToString() on a nullable gives "True" or "False" here
                // since HasValue was checked.
                query = ReplaceValue(query, "includeAppointmentTypes", includeAppointmentTypes.ToString());
            }

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                result = JsonConvert.DeserializeObject<List<AppointmentClass>>(responseBody);
            }

            return result;
        }

        /// <summary>
        /// Serializes the whole appointment as the JSON body and returns the new appointment's id.
        /// </summary>
        public Guid PostAppointment(AppointmentNew newAppt)
        {
            Guid result = Guid.Empty;

            string query = "/dapi/Appointment";
            
            string body = JsonConvert.SerializeObject(newAppt);
            var uri = new Uri(Ocean.BaseURL + query);
            // The three-argument overload sends the body with an explicit "application/json"
            // content type, unlike the two-argument call in AddDayNote.
            var responseBody = Ocean.GetResponseString(uri, body, "application/json");

            if (!string.IsNullOrEmpty(responseBody))
            {
                // The reply is a JSON string; an unparsable id leaves Guid.Empty, which callers
                // should treat as failure.
                Guid.TryParse(JsonConvert.DeserializeObject<string>(responseBody), out result);
            }

            return result;
        }

        public List<OpenReservation> PostScheduleSearch(ScheduleSearchOptions searchOptions)
        {
            // Starts as an empty list so an empty reply returns no slots rather than null, unlike
            // GetChairs and GetScheduleDays.
            List<OpenReservation> closestAvailableTimes = new List<OpenReservation>();

            string query = "/dapi/ScheduleSearch";
            // The search options are sent as JSON in the request body, not as query parameters.
            string body = JsonConvert.SerializeObject(searchOptions);
            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri, body, "application/json");

            if (!string.IsNullOrEmpty(responseBody))
            {
                closestAvailableTimes = JsonConvert.DeserializeObject<List<OpenReservation>>(responseBody);
            }

            return closestAvailableTimes;
        }

        public LightBarChair GetLightBarChair(string chairId)
        {
            // Returns null when the reply is empty, the same as GetChairs.
            LightBarChair chair = null;

            string query = "/dapi/LightBarChair?chairId={chairId}";
            query = ReplaceValue(query, "chairId", chairId);

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                chair = JsonConvert.DeserializeObject<LightBarChair>(responseBody);
            }

            return chair;
        }

        /// <summary>
        /// Returns true only when the server replies with JSON true; an empty reply gives false.
        /// </summary>
        public bool PutLightBarChair(LightBarChairUpdate chair)
        {
            bool result = false;

            string query = "/dapi/LightBarChair";
            string body = JsonConvert.SerializeObject(chair);
            var uri = new Uri(Ocean.BaseURL + query);
            // Sent as PUT; the body is the whole update serialized as JSON.
            var responseBody = Ocean.GetResponseString(uri, body, "application/json", "PUT");

            if (!string.IsNullOrEmpty(responseBody))
            {
                result = JsonConvert.DeserializeObject<bool>(responseBody);
            }

            return result;
        }

        public List<LightBarChair> GetLightBarChairs(string locationId)
        {
            // An empty reply returns an empty list; a JSON "null" reply returns null.
            List<LightBarChair> chairs = new List<LightBarChair>();

            string query = "/dapi/LightBarChairs?locationId={locationId}";
            query = ReplaceValue(query, "locationId", locationId);

            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                chairs = JsonConvert.DeserializeObject<List<LightBarChair>>(responseBody);
            }

            return chairs;
        }

        /// <summary>
        /// Takes no parameters. An empty reply returns an empty list, while a JSON null reply
        /// returns null.
        /// </summary>
        public List<LightBarStatus> GetLightBarStatuses()
        {
            List<LightBarStatus> statuses = new List<LightBarStatus>();

            string query = "/dapi/LightBarStatuses";
            var uri = new Uri(Ocean.BaseURL + query);
            var responseBody = Ocean.GetResponseString(uri);

            if (!string.IsNullOrEmpty(responseBody))
            {
                statuses = JsonConvert.DeserializeObject<List<LightBarStatus>>(responseBody);
            }

            return statuses;
        }

        #endregion Schedule
    }
}
