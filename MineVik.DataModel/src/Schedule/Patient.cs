/*
 * A patient with a Guid id, a second id string and a name.
 */
using System;

namespace MineVik.DataModel.Schedule
{
    public class Patient
    {
        public Guid Id { get; set; }
        public string OtherId { get; set; }
        public string Name { get; set; }
    }
}
