namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A specialty a patient is treated in; BackColor is a packed colour number.
    /// </summary>
    public class PatientSpecialty
    {
        public string specialtyID { get; set; }
        public string specialtyDescr { get; set; }
        public string SpecialtyCode { get; set; }
        public int BackColor { get; set; }
    }
}
