/*
 * Pairs an IAppointmentType with an integer Count.
 */
namespace MineVik.DataModel.Core.Schedule
{
    public interface IAppointmentTypeSummary
    {
        IAppointmentType Type { get; set; }
        int Count { get; set; }
    }
}
