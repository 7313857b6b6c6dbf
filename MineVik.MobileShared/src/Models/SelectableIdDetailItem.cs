namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// A pickable row with a detail line under its title.
	/// </summary>
	public class SelectableIdDetailItem : SelectableIdItem
	{
		public string Detail { get; set; }
	}
}
