/*
 * One diagnosis-to-presentation link, stored as a pair of ID strings.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumDiagnosisPresentation
    {
        string DiagnosisID { get; set; }
        string PresentationID { get; set; }
    }
}
