/*
 * A schedule column with an id, a name and a templated name.
 */
namespace MineVik.DataModel.Schedule
{
    public class Column : Core.Schedule.IColumn
    {
        public string ID { get; set; }         

        public string Name { get; set; }        

        public string TemplatedName { get; set; }
    }
}
