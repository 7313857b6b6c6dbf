/*
 * Holds one status ID with its appointment list; Appts starts out null.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.GPS
{
    public class GpsAppointmentsWithStatus
    {
        public Guid StatusID { get; set; }
        public List<GpsAppointment> Appts { get; set; }
    }
}
