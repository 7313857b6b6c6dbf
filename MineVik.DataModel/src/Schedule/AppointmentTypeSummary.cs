/*
 * Pairs an appointment type with a count.
 */
using System;
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
    public class AppointmentTypeSummary : IAppointmentTypeSummary
    {
        public IAppointmentType Type { get; set; }        
        public int Count { get; set; }

		/// <summary>
		/// Code NP, count 3 and description Exam give "NP [3] Exam"; a null Type throws
		/// NullReferenceException.
		/// </summary>
		public override string ToString()
		{
			return Type.Code + " [" + Count.ToString() + "] " + Type.Description;
		}
    }
}
