/*
 * Builds /dapi request paths for GPS statuses, appointment counts, appointment lists and status
 * updates. Each request goes out through the OceanBase connection inherited from ProxyBase, and
 * the JSON reply is deserialized with Json.NET. No method catches exceptions, so transport or
 * deserialization errors reach the caller; an empty or null response yields null or false.
 */
using System.Collections.Generic;
using MineVik.DataModel.GPS;
using Newtonsoft.Json;
using System;

namespace MineVik.Data.Ocean
{
    public class PatientGPSProxy : ProxyBase
    {
        public PatientGPSProxy(OceanBase ocean) : base(ocean)
        {
        }

        // **
        // ** GetGpsStatuses()
        // **

        public List<GpsStatus> GetGpsStatuses()
        {
            List<GpsStatus> o = null;

            string methodPath = "/dapi/GpsStatuses";

            // BaseURL and methodPath are joined as plain strings, so a trailing slash on BaseURL
            // would produce a double slash before dapi.
            Uri uri = new Uri(this.Ocean.BaseURL + methodPath);
            // No body is passed here, unlike the Post methods below.
            string result = this.Ocean.GetResponseString(uri);
            if (!string.IsNullOrEmpty(result))
            {
                o = JsonConvert.DeserializeObject<List<GpsStatus>>(result);
            }

            return o;
        }

        // **
        // ** PostGpsStatusApptCounts()
        // **

        public List<GpsStatusApptCount> PostGpsStatusApptCounts(List<Guid> location_ids)
        {
            List<GpsStatusApptCount> o = null;

            string methodPath = "/dapi/GpsStatusApptCounts";
            // The location id list becomes a JSON array body; for example, two ids give a
            // two-element array of Guid strings.
            string jsonSend = JsonConvert.SerializeObject(location_ids);
            Uri uri = new Uri(this.Ocean.BaseURL + methodPath);
            string result = this.Ocean.GetResponseString(uri, jsonSend);
            if (!string.IsNullOrEmpty(result))
            {
                o = JsonConvert.DeserializeObject<List<GpsStatusApptCount>>(result);
            }

            return o;
        }

        // **
        // ** PostGpsStatusAppointments()
        // **

        public List<GpsAppointment> PostGpsStatusAppointments(Guid gpsStatusId, List<Guid> location_ids)
        {
            List<GpsAppointment> o = null;

            string methodPath = "/dapi/GpsStatusAppointments?gpsStatusId={gpsStatusId}";
            // The B format writes the Guid wrapped in braces with hyphens, and that is the form
            // the id takes in the query string.
            methodPath = ReplaceValue(methodPath, "gpsStatusId", gpsStatusId.ToString("B"));

            string jsonSend = JsonConvert.SerializeObject(location_ids);
            Uri uri = new Uri(this.Ocean.BaseURL + methodPath);
            string result = this.Ocean.GetResponseString(uri, jsonSend);
            if (!string.IsNullOrEmpty(result))
            {
                o = JsonConvert.DeserializeObject<List<GpsAppointment>>(result);
            }

            return o;
        }

        // **
        // ** PutAppointmentGpsStatus()
        // **

        public bool PutAppointmentGpsStatus(Guid appointmentId, Guid gpsStatusId, bool deleteHistory)
        {
            bool result = false;

            string methodPath = "/dapi/AppointmentGpsStatus?appointmentId={appointmentId}&gpsStatusId={gpsStatusId}&deleteHistory={deleteHistory}";
            methodPath = ReplaceValue(methodPath, "appointmentId", appointmentId.ToString("B"));
            methodPath = ReplaceValue(methodPath, "gpsStatusId", gpsStatusId.ToString("B"));
            // bool.ToString yields a capitalized True or False in the query string.
            methodPath = ReplaceValue(methodPath, "deleteHistory", deleteHistory.ToString());

            Uri uri = new Uri(this.Ocean.BaseURL + methodPath);
            // A single space is passed as the body along with an explicit PUT verb; all three
            // values travel in the query string, so the body carries no data.
            string response = this.Ocean.GetResponseString(uri, " ", null, "PUT");
            if (!string.IsNullOrEmpty(response))
            {
                // The reply is read as a JSON boolean; a non-boolean reply throws here, and the
                // exception is caught by DataFactory.PutAppointmentGpsStatus.
                result = JsonConvert.DeserializeObject<bool>(response);
            }

            return result;
        }
    }
}
