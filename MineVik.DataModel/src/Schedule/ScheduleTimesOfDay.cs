/*
 * Morning and afternoon flags, both true on a new instance.
 */
namespace MineVik.DataModel.Schedule
{
    public class ScheduleTimesOfDay
    {
        public bool Am { get; set; } = true;
        public bool Pm { get; set; } = true;
    }
}
