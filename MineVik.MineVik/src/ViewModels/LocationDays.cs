/*
 * Schedule data for one location: its layout, templates, per-date counts, day notes, a loaded
 * flag, and today and tomorrow items.
 */
using MineVik.DataModel.Core.Schedule;
using MineVik.MineVik.Models;
using System;
using System.Collections.Generic;

namespace MineVik.MineVik.ViewModels
{
	public struct LocationDays
	{

		public ILayout	 LocationLayout;
		public List<ITemplate> Templates;
		public Dictionary<DateTime, Int32> Counts;

		public List<IDayNote>	Notes;
		public bool Loaded;
		public DayItem today;
		public DayItem tomorrow;

	}
}
