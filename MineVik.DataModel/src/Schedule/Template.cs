/*
 * A schedule template applied to a day, with a name and an integer color.
 */
using System;

namespace MineVik.DataModel.Schedule
{
    public class Template : Core.Schedule.ITemplate
    {
        public DateTime DateApplied
        { get; set; }

        public string Name
        { get; set; }

        public int Color
        { get; set; }

        /// <summary>
        /// A Color of 0 marks the day as closed.
        /// </summary>
        public bool IsClosedDay
        {
            get
            {
                return this.Color.Equals(0);
            }
        }
    }
}
