/*
 * Describes one scheduled appointment along with its patient details. Several DateTime values come
 * paired with a string Formatted twin. Type and status are nested contracts that carry int color
 * values.
 */
using System;

namespace MineVik.DataModel.Core.Schedule
{
    public interface IAppointment
    {
        string ID { get; set; }
        DateTime Date { get; set; }
        string DateFormatted { get; set; }
        DateTime Time { get; set; }
        string TimeFormatted { get; set; }
        /// <summary>
        /// Nothing here ties StartDateTime to Date and Time, so an implementer has to keep them
        /// consistent itself.
        /// </summary>
        DateTime StartDateTime { get; set; }
        string StartDateTimeFormatted { get; set; }
        IAppointmentType Type { get; set; }
        IAppointmentStatus Status { get; set; }
        string Assistant { get; set; }
        DateTime DateEntered { get; set; }
        string DateEnteredFormatted { get; set; }
        string LocationCode { get; set; }
        int Minutes { get; set; }
        string Orthodontist { get; set; }
        
        #region patient
        string PatientName { get; set; }
        string PatientIndexName { get; set; }
        string PatientID { get; set; }
        string PatientOtherID { get; set; }
        string PatSpecialty { get; set; }
        #endregion
    }
}
