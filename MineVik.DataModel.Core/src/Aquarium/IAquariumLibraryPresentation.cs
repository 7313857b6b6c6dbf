/*
 * One library-to-presentation link, held as two ID strings.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumLibraryPresentation
    {
        string PresentationID { get; set; }
        string LibraryID { get; set; }
    }
}
