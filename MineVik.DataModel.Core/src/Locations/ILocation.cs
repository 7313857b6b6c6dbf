/*
 * A location as a string ID and a name.
 */
namespace MineVik.DataModel.Core.Locations
{
    public interface ILocation
    {
        string ID { get; set; }
        string Name { get; set; }
    }
}
