/*
 * Cached schedule search choices, namely appointment classes and types, providers, assistants,
 * locations and specialty types, with a time at which the set expires.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Employees;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Schedule;
using MineVik.DataModel.Specialties;

namespace MineVik.MineVik.Models
{
    public class ScheduleSearchCachedOptions
    {
        public List<AppointmentClass> Classes { get; set; }
        public List<AppointmentType> Types { get; set; }
        public List<DapiEmployee> Providers { get; set; }
        public List<DapiEmployee> Assistants { get; set; }
        public List<Location> Locations { get; set; }
        public List<SpecialtyType> SpecialtyTypes { get; set; }
        /// <summary>
        /// Nothing in this class checks this time, so code reading the cache must compare it with
        /// the current time to decide whether the lists are stale.
        /// </summary>
        public DateTime ExpireCacheDateTime { get; set; }
    }
}
