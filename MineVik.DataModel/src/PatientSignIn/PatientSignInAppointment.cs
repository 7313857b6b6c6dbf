using System;

namespace MineVik.DataModel.PatientSignIn
{
    /// <summary>
    /// An appointment of the day a patient can sign in for (JSON). FullName may be empty; then
    /// the first and last names are shown.
    /// </summary>
    public class PatientSignInAppointment
    {
        public Guid AppointmentID { get; set; }
        public DateTime AppointmentTime { get; set; }
        public Guid PatientID { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime PatientBirthdate { get; set; }
    }
}
