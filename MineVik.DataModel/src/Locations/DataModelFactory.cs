namespace MineVik.DataModel.Locations
{
    public class DataModelFactory
    {
        /// <summary>
        /// Returns a new Location on every call.
        /// </summary>
        public static Location GetLocation()
        {
            return new Location();
        }
    }
}
