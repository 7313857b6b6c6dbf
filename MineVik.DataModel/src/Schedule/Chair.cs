/*
 * A chair identified by a Guid, with a display name.
 */
using System;

namespace MineVik.DataModel.Schedule
{
    public class Chair
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
