/*
 * An image descriptor with an int ID and a name.
 */
namespace MineVik.DataModel.Core.Images
{
    public interface IImageDescriptor
    {
        int ID { get; set; }
        string name { get; set; }
    }
}
