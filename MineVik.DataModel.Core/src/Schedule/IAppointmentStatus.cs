/*
 * An appointment status: code, description and an int ForeColor value.
 */
namespace MineVik.DataModel.Core.Schedule
{
    public interface IAppointmentStatus
    {
        string Code { get; set; }
        string Description { get; set; }
        int ForeColor { get; set; }
    }
}
