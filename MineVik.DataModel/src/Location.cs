using MineVik.DataModel.Core.Locations;

namespace MineVik.DataModel.Locations
{
    /// <summary>
    /// A practice location by ID and name.
    /// </summary>
    public class Location : ILocation
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
