/*
 * Returns a fresh Patient or PatientReferral on each call, typed only as its Core interface.
 */
using MineVik.DataModel.Core.Patients;

namespace MineVik.DataModel.Patients
{
    public class DataModelFactory
    {
        public static IPatient GetPatient()
        {
            return new Patient();
        }

        public static IPatientReferral GetPatientReferral()
        {
            return new PatientReferral();
        }
    }
}
