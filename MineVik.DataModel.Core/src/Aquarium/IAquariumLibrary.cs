/*
 * A named library with a string ID; IAquariumLibraryPresentation rows carry that ID as LibraryID.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumLibrary
    {
        string ID { get; set; }
        string Name { get; set; }
    }
}
