namespace MineVik.DataModel.Schedule
{
    /// <summary>
    /// Weekdays a schedule search may return times on.
    /// </summary>
    public class ScheduleDaysOfWeek
    {
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
    }
}
