namespace MineVik.DataModel.Schedule
{
    /// <summary>
    /// A reservation on a schedule day; the app reads none of its fields.
    /// </summary>
    public class ScheduleDayReservation
    {
    }
}
