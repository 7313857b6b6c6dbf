using MineVik.DataModel.Patients;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// Referral extended with a grouping key used for list display.
    /// </summary>
    public class PatientReferralItem : PatientReferral
    {
        public int GroupType { get; set; }
    }
}
