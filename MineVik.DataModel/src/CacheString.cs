/*
 * Wraps a single string in an object; Create sets Data from its argument.
 */
namespace MineVik.DataModel
{
    public class CacheString
    {
        public string Data { get; set; }

        public static CacheString Create (string obj)
        {
            return new CacheString{ Data = obj };
        }
    }
}
