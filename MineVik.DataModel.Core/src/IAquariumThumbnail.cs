/*
 * Thumbnail bytes for an item, keyed by ID, with a flag telling whether thumbnails are loaded.
 */
namespace MineVik.DataModel.Core
{
    public interface IAquariumThumbnail
    {
        string ID { get; set; }
        byte[] ThumbImage { get; set; }
        bool IsThumbnailsLoaded { get; set; }
    }
}
