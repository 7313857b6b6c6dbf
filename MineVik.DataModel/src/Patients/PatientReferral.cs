using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Patients;

namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// Someone who referred the patient or was referred to; EntityType tells what EntityID is.
    /// </summary>
    public class PatientReferral : IPatientReferral
    {
        public string Name { get; set; }
        public string EntityID { get; set; }
        public enumEntityType EntityType { get; set; }
        public string Description { get; set; }
    }
}
