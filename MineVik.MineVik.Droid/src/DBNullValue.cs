/*
 * Registers with Xamarin.Forms dependency lookup an Android IDBNullValue implementation whose
 * Value returns DBNull.Value.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.DBNullValue))]
namespace MineVik.MineVik.Droid
{
    public class DBNullValue : global::MineVik.Utility.IDBNullValue
    {
        public object Value()
        {
            return DBNull.Value;
        }
    }
}
