/*
 * Describes an appointment that occupies a chair: its id, patient, type, specialty, length and
 * four timestamps. Every timestamp setter marks the assigned value as UTC.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Schedule
{
    public class ChairAppointment
    {
        public Guid Id { get; set; }
        private DateTime _inStatusTime;
        public DateTime InStatusTime
        {
            get { return _inStatusTime; }
            // SpecifyKind only relabels the Kind and leaves the clock value unchanged, so no
            // conversion happens: a local 09:00 assigned here reads back as 09:00 UTC.
            set { _inStatusTime = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        private DateTime _inChairTime;
        public DateTime InChairTime
        {
            get { return _inChairTime; }
            set { _inChairTime = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        private DateTime _scheduledStartTime;
        public DateTime ScheduledStartTime
        {
            get { return _scheduledStartTime; }
            set { _scheduledStartTime = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        private DateTime _scheduledEndTime;
        public DateTime ScheduledEndTime
        {
            get { return _scheduledEndTime; }
            set { _scheduledEndTime = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }
        public int Minutes { get; set; }
        public AppointmentType Type { get; set; }
        public Patient Patient { get; set; }
        public Specialty Specialty { get; set; }
    }
}
