namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A billing party or insurance policy of a patient that a comment can be filed under; the ID
    /// has the same "P"/"B" prefix as PatientCommentView.BillingPartyOrPolicyID.
    /// </summary>
    public class BillingPartyOrPolicy
    {
        public string billingPartyOrPolicyID { get; set; }
        public string billingPartyOrPolicyDescr { get; set; }
    }
}
