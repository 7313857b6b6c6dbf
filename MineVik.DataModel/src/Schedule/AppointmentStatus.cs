/*
 * Describes an appointment status by code and description, with an integer text color.
 */
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
    public class AppointmentStatus : IAppointmentStatus
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public int ForeColor { get; set; }
    }
}
