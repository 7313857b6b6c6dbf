namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A billing party of a patient; the app reads none of its fields.
    /// </summary>
    public class PatientBillingParty
    {
    }
}
