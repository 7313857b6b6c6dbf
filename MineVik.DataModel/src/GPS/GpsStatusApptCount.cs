/*
 * Pairs a GPS status ID with its appointment count.
 */
using System;

namespace MineVik.DataModel.GPS
{
    public class GpsStatusApptCount
    {
        public Guid GpsStatusId { get; set; }
        public int ApptCount { get; set; }
    }
}
