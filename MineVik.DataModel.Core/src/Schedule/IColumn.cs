/*
 * A schedule column; ILayout holds a list of these as Chairs.
 */
namespace MineVik.DataModel.Core.Schedule
{
    public interface IColumn
    {
        string ID { get; set; }
        string Name { get; set; }
        string TemplatedName { get; set; }
    }
}
