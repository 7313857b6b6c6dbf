using System;

namespace MineVik.MineVik.Models
{
	/// <summary>
	/// A side-menu entry: HamburgerMenu.NavigateTo opens a new TargetType page (LoginPage signs
	/// out, none scans a badge).
	/// </summary>
	public class MenuItem
	{
		public string Title { get; set; }

		public string IconSource { get; set; }

		public Type TargetType { get; set; }
	}
}
