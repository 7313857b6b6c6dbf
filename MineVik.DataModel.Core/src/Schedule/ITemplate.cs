/*
 * A named, colored template with the date it was applied; IsClosedDay has only a getter.
 */
using System;

namespace MineVik.DataModel.Core.Schedule
{
    public interface ITemplate
    {
        DateTime DateApplied { get; set; }
        string Name { get; set; }
        int Color { get; set; }
        bool IsClosedDay { get; }
    }
}
