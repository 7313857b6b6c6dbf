/*
 * Schedule entry as GPS data, with patient, provider, chair and specialty links and two colors
 * serialized through ColorConverter. The setters of the three time properties stamp each value as
 * UTC. AppointmentType, Patient and Specialty start as fresh empty objects. Chair, Assistant and
 * Provider start as null.
 */
using System;
using MineVik.DataModel.Schedule;
using Newtonsoft.Json;

namespace MineVik.DataModel.GPS
{
    public class GpsAppointment
    {
        public Guid Id { get; set; }
        public Guid GpsStatusId { get; set; }
        private DateTime _inStatusTime;
        public DateTime InStatusTime
        {
            get
            {
                return _inStatusTime;
            }
            set
            {
                _inStatusTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        private DateTime _scheduledStartTime;
        public DateTime ScheduledStartTime
        {
            get
            {
                return _scheduledStartTime;
            }
            set
            {
                _scheduledStartTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        private DateTime _signedInTime;
        public DateTime SignedInTime
        {
            get
            {
                return _signedInTime;
            }
            set
            {
                _signedInTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        public string ApptNotes { get; set; }
        public string EarlyLate { get; set; }
        public string GpsNotes { get; set; }
        public string Location { get; set; }
        public decimal? TotalDue { get; set; }
        /// <summary>
        /// A plain int, so 0 cannot be told apart from a value that was never set.
        /// </summary>
        public int WaitMinutes { get; set; }

        [JsonConverter(typeof(ColorConverter))]
        public Color GpsColor { get; set; }

        [JsonConverter(typeof(ColorConverter))]
        public Color LightBarColor { get; set; }

        public Chair Chair { get; set; }
        public Employee Assistant { get; set; }
        public AppointmentType AppointmentType { get; set; } = new AppointmentType();
        public Employee Provider { get; set; }
        public Patient Patient { get; set; } = new Patient();
        public Specialty Specialty { get; set; } = new Specialty();
    }
}
