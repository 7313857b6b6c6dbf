namespace MineVik.MineVik.Models
{
    /// <summary>
    /// A practice location with the slot length (minutes) of its schedule layout.
    /// </summary>
    public class LocationItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int SlotUnit { get; set; }
    }
}
