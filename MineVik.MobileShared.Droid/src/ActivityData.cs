/*
 * Holds static, process-wide dictionaries, one per value type, that any code can read and write by
 * string key until Clear empties them.
 */
using System.Collections.Generic;

namespace MineVik.MobileShared.Droid
{
    public static class ActivityData
    {
        /// <summary>
        /// Values of any type are stored as object, so readers must cast them back.
        /// </summary>
        public static Dictionary<string, object> DataObject = new Dictionary<string, object>();

        public static Dictionary<string, int> DataInt = new Dictionary<string, int>();

        public static Dictionary<string, decimal> DataDec = new Dictionary<string, decimal>();

        public static Dictionary<string, string> DataString = new Dictionary<string, string>();

        public static Dictionary<string, bool> DataBool = new Dictionary<string, bool>();

        /// <summary>
        /// Empties the five dictionaries but keeps the same instances, so references held elsewhere
        /// stay valid.
        /// </summary>
        public static void Clear()
        {
            DataObject.Clear();
            DataInt.Clear();
            DataDec.Clear();
            DataString.Clear();
            DataBool.Clear();
        }
    }
}
