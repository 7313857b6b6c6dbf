using System;
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Android side of the shared data layer's null marker.
    /// </summary>
    public class DBNullValue : MineVik.Utility.IDBNullValue
    {
        public object Value()
        {
            // Always the single shared DBNull instance.
            return DBNull.Value;
        }
    }
}
