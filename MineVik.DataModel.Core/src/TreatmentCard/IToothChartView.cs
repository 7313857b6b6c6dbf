/*
 * Identifies a tooth chart view by a string ID and a Name.
 */
namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface IToothChartView
    {
        string ID { get; set; }
        string Name { get; set; }
    }
}
