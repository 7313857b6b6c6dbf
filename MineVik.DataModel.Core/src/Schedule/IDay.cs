/*
 * One schedule day: its date, applied ITemplate, appointment count and list of day notes.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Schedule
{
    public interface IDay
    {
        DateTime Date { get; set; }
        ITemplate Template { get; set; }
        int AppointmentCount { get; set; }
        List<IDayNote> DayNotes { get; set; }
    }
}
