/*
 * Carries one patient's appointment for a sign-in list whose rows can be selected.
 */
using System;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class PatientSignInItem : SelectableItem
    {
        public Guid PatientID { get; set; }

        public Guid AppointmentID { get; set; }

        public DateTime PatientBirthday { get; set; }

        public DateTime AppointmentTime { get; set; }

        /// <summary>
        /// Set separately, so nothing here keeps it in step with AppointmentTime.
        /// </summary>
        public string AppointmentTimeStr { get; set; }
    }
}
