/*
 * A dated note with text, a StartTime to EndTime span and a full-day flag.
 */
using System;

namespace MineVik.DataModel.Core.Schedule
{
    public interface IDayNote
    {
        DateTime Date { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        string Text { get; set; }
        bool IsFullDayNote { get; set; }
    }
}
