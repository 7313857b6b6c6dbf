// Stands in for System.Data.Pcl (the portable DataSet library the data layer reads select-command
// results with): DataSet, DataTable, DataRow. The work is handed on to System.Data.
using System.Collections.Generic;

namespace System.Data.Pcl
{
    public class DataSet : IDisposable
    {
        public List<DataTable> Tables { get; } = new List<DataTable>();

        public void Dispose()
        {
            foreach (DataTable table in Tables)
                table.Dispose();
            Tables.Clear();
        }
    }

    public class DataTable : System.Data.DataTable
    {
        public DataTable() { }

        public DataTable(string tableName) : base(tableName) { }

        public new DataRow NewRow() => (DataRow)base.NewRow();

        protected override Type GetRowType() => typeof(DataRow);

        protected override System.Data.DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataRow(builder);
    }

    public class DataRow : System.Data.DataRow
    {
        protected internal DataRow(DataRowBuilder builder) : base(builder) { }
    }
}
