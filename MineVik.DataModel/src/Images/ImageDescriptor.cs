/*
 * Plain settable record of an image's ID, name and type code.
 */
namespace MineVik.DataModel.Images
{
    public class ImageDescriptor
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ImageTypeCode { get; set; }
    }
}
