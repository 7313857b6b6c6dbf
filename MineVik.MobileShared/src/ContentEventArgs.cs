using System;

namespace MineVik.MobileShared
{
	/// <summary>
	/// Event data that hands one object from the raiser to its handlers.
	/// </summary>
	public class ContentEventArgs : EventArgs
	{
		public object Content { get; set; }
	}
}
