/*
 * A named playlist with a description; IsDefault flags a default playlist, and items refer back to
 * it by PlaylistID.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumPlaylist
    {
        string ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        bool IsDefault { get; set; }
    }
}
