/*
 * One playlist entry linking a playlist to a presentation by ID.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumPlaylistItem
    {
        string PlaylistID { get; set; }
        string Description { get; set; }
        string PresentationID { get; set; }
        /// <summary>
        /// Index holds the entry's position, and the interface does not enforce that it is unique.
        /// </summary>
        int Index { get; set; }
    }
}
