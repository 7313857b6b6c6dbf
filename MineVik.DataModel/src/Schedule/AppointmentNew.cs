/*
 * Carries the fields for creating or saving one appointment. Patient, appointment type, schedule
 * column, location, provider and specialty are given by id, while the date, times, assistant,
 * emergency flag, length and note are nullable so they can be left out.
 */
using System;

namespace MineVik.DataModel.Schedule
{
    public class AppointmentNew
    {
        public DateTime? Date { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public Guid PatientId { get; set; }
        public Guid AppointmentTypeId { get; set; }
        public Guid ScheduleColumnId { get; set; }
        public Guid LocationId { get; set; }
        public int SpecialtyTypeId { get; set; }
        public Guid ProviderId { get; set; }
        public Guid? Id { get; set; }
        public Guid? AssistantId { get; set; }
        public bool? IsEmergency { get; set; }
        public int? Minutes { get; set; }
        /// <summary>True when Minutes was typed in and replaces the appointment type's length.</summary>
        public bool? OverrideMinutes { get; set; }
        public string Note { get; set; }
    }
}
