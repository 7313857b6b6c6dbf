/*
 * Models one day of a schedule at one location as JSON-serializable objects. ScheduleDay holds the
 * applied template, the chairs, the booked appointments and the reservations. Every Color property
 * is converted through ColorConverter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MineVik.DataModel.Schedule
{
    public class ScheduleDay
    {
        public DateTime Date { get; set; }
        public Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public ScheduleTemplate TemplateApplied { get; set; }
        public List<Chair> Chairs { get; set; }
        public List<ScheduleDayAppointment> Appointments { get; set; }
        public List<ScheduleDayReservation> Reservations { get; set; }
    }

    /// <summary>
    /// One booked appointment on the day. Most fields are nullable, so an entry may lack a chair,
    /// times, type, patient, status, provider or assistant. Names and codes are carried alongside
    /// their ids.
    /// </summary>
    public class ScheduleDayAppointment
    {
        public Guid Id { get; set; }
        public Guid? ChairId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? Minutes { get; set; }
        public Guid? AppointmentTypeId { get; set; }
        public string AppointmentTypeCode { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
        public Guid? PatientId { get; set; }
        public string PatientName { get; set; }
        public Guid? StatusId { get; set; }
        public string StatusCode { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color StatusColor { get; set; }
        public int SpecialtyTypeId { get; set; }
        public Guid? ProviderId { get; set; }
        public string ProviderName { get; set; }
        public Guid? AssistantId { get; set; }
        public string AssistantName { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>
        /// DateConfirmed is nullable independently of Confirmed, and nothing here keeps the two in
        /// step.
        /// </summary>
        public DateTime? DateConfirmed { get; set; }
        public bool IsEmergency { get; set; }
        public bool SoonerIfPossible { get; set; }
        public string Note { get; set; }
        public Guid? OriginalId { get; set; }
        public DateTime? DateEntered { get; set; }
    }

    /// <summary>
    /// The template applied to the day, with its name and a JSON-converted color.
    /// </summary>
    public class ScheduleTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
    }
}
