/*
 * A schedule layout for a location: start and end times, slot unit, header color and chair
 * columns.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
    public class Layout : ILayout
    {
        /// <summary>
        /// Starts as an empty list on a new instance; the setter can replace it, including with
        /// null.
        /// </summary>
        List<IColumn> _Chairs = new List<IColumn>();

        public string ID { get; set; }
        public string LocationID { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int SlotUnit { get; set; }
        public int HeaderColor { get; set; }

        public List<IColumn> Chairs
        {
            get { return _Chairs; }
            set { _Chairs = value; }
        }

    }
}
