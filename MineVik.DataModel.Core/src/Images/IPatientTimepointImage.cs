/*
 * An image at one timepoint: its IImageInfo2, thumbnail bytes, width and height, and a loaded
 * flag.
 */
namespace MineVik.DataModel.Core.Images
{
    public interface IPatientTimepointImage
    {
        IImageInfo2 ImageInfo { get; set; }
        byte[] ThumbImage { get; set; }
        bool IsLoaded { get; set; }
        int Width { get; set; }
        int Height { get; set; }
    }
}
