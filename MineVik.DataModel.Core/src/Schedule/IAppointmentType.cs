/*
 * An appointment type: code, description and an int BackColor value.
 */
namespace MineVik.DataModel.Core.Schedule
{
    public interface IAppointmentType
    {
        string Code { get; set; }
        string Description { get; set; }
        int BackColor { get; set; }
    }
}
