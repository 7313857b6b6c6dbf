namespace MineVik.DataModel.Core.Images
{
    /// <summary>
    /// Position and size of one image slot in a layout.
    /// </summary>
    public interface ILayoutImage
    {
        int Type { get; set; }
        int View { get; set; }
        int X { get; set; }
        int Y { get; set; }
        int Height { get; set; }
        int Width { get; set; }
        string ImageTypeCode { get; } //returns dolImageType enum as Int, as string (name)
        int ImageType { get; }        //returns dolImageType enum as Int
    }
}
