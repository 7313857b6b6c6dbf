/*
 * One treatment-to-presentation link, held as two ID strings.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumTreatmentPresentation
    {
        string TreatmentID { get; set; }
        string PresentationID { get; set; }
    }
}
