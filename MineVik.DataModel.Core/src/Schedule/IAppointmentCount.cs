/*
 * Pairs a schedule date with an appointment count for that date.
 */
using System;

namespace MineVik.DataModel.Core.Schedule
{
    public interface IAppointmentCount
    {
        DateTime ScheduleDate { get; set; }
        int Count { get; set; }
    }
}
