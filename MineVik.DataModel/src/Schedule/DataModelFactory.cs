/*
 * Static factory that returns new schedule model objects typed as their Core.Schedule interfaces.
 * Most methods return bare instances whose reference members are null. GetAppointment and
 * GetAppointmentTypeSummary attach new empty type objects, and GetDay attaches an empty note list.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Schedule
{
    public class DataModelFactory
    {
        public static Core.Schedule.IAppointmentTypeSummary GetAppointmentTypeSummary()
        {
			return new AppointmentTypeSummary()
            {
                Type = GetAppointmentType()
            };
        }

        public static Core.Schedule.IAppointmentCount GetAppointmentCount()
        {
            return new AppointmentCount();
        }

        public static Core.Schedule.IAppointment GetAppointment()
        {
            // Status and Type are set so callers can fill in their fields without creating them;
            // each call gets its own new objects.
            Appointment app = new Appointment();
            app.Status = GetAppointmentStatus();
            app.Type = GetAppointmentType();
            return app;
        }

        public static Core.Schedule.IAppointmentStatus GetAppointmentStatus()
        {
            return new AppointmentStatus();
        }

        public static Core.Schedule.IAppointmentType GetAppointmentType()
        {
            return new AppointmentType();
        }

        public static Core.Schedule.IDayNote GetDayNote()
        {
            return new DayNote();
        }

        public static Core.Schedule.IDay GetDay()
        {
            Day day = new Day();
            // Starts DayNotes empty rather than null, so notes can be added directly; Template
            // stays null.
            day.DayNotes = new List<Core.Schedule.IDayNote>();
            return day;
        }

        public static Core.Schedule.ILayout GetLayout()
        {
            return new Layout();
        }

        public static Core.Schedule.IColumn GetColumn()
        {
            return new Column();
        }

        public static Core.Schedule.ITemplate GetTemplate()
        {
            return new Template();
        }
    }
}
