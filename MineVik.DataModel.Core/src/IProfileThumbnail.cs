/*
 * Thumbnail bytes for one entity, identified by its ID and its enumEntityType.
 */
namespace MineVik.DataModel.Core
{
    public interface IProfileThumbnail
    {
        string EntityID { get; set; }
        byte[] ThumbImage { get; set; }
        enumEntityType EntityType { get; set; }
    }
}
