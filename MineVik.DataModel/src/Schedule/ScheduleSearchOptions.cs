/*
 * Filters for searching the schedule: a location and optional provider, or arrays of each, a date
 * range, length in minutes, patient, appointment type or class, chairs, days of the week, times of
 * day and a result cap. Nullable values let a search leave a filter unset.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Schedule
{
    public class ScheduleSearchOptions
    {
        public Guid LocationId { get; set; }
        public Guid? ProviderId { get; set; }
        public Guid[] LocationIds { get; set; }
        public Guid[] ProviderIds { get; set; }
        public int? Minutes { get; set; }
        public bool? IncludeAllPossibleTimes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public Guid? PatientId { get; set; }
        public bool? UsePatientPreferredOptionsIfEnabled { get; set; }
        public Guid? AppointmentTypeId { get; set; }
        public Guid? AppointmentTypeClassId { get; set; }
        public ScheduleDaysOfWeek DaysOfWeek { get; set; }
        public ScheduleTimesOfDay TimesOfDay { get; set; }
        public List<Guid> ChairIds { get; set; }
        public int? MaxResult { get; set; }  
    }
}
