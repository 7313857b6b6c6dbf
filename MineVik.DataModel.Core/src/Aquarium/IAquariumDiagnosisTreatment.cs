/*
 * One diagnosis-to-treatment link, stored as a pair of ID strings.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumDiagnosisTreatment
    {
        string DiagnosisID { get; set; }
        string TreatmentID { get; set; }
    }
}
