using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Schedule
{
    public class Day:Core.Schedule.IDay
    {
        public DateTime Date { get; set; }

        //Template for the day
        public Core.Schedule.ITemplate Template { get; set; }

        //Count of appointments scheduled for day
        public int AppointmentCount { get; set; }

        /// <summary>
        /// Null unless the day came from DataModelFactory.GetDay.
        /// </summary>
        public List<Core.Schedule.IDayNote> DayNotes { get; set; }
    }
}
