/*
 * A schedule layout tied to a location ID, with start and end times, SlotUnit, HeaderColor and its
 * list of chair columns.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Schedule
{
    public interface ILayout
    {
        string ID { get; set; }
        string LocationID { get; set; }
        string Description { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int SlotUnit { get; set; }
        int HeaderColor { get; set; }
        List<IColumn> Chairs { get; set; }
    }
}
