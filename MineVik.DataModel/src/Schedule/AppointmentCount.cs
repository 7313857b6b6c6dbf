/*
 * Pairs a schedule date with how many appointments it holds.
 */
using System;
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
    public class AppointmentCount : IAppointmentCount
    {
        public DateTime ScheduleDate { get; set; }
        public int Count { get; set; }
    }
}
