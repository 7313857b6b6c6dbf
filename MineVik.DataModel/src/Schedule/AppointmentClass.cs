using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Schedule
{
    /// <summary>
    /// A group of appointment types (JSON); AppointmentTypes stays null unless the server was
    /// asked to include them.
    /// </summary>
    public class AppointmentClass
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int Minutes { get; set; }
        public List<AppointmentType> AppointmentTypes { get; set; }
    }
}
