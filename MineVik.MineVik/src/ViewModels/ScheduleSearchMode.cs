namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// What a schedule search looks for, as ScheduleSearchViewModel.SearchByMode holds it (the
    /// values of AppointmentTypeClassRadioList).
    /// </summary>
    public enum ScheduleSearchMode
    {
        Appointment_Type = 1,
        Appointment_Class = 2
    }
}
