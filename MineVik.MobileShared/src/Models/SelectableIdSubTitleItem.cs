namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// A pickable row with a subtitle, as SelectableTitleSubTitleCell shows it.
	/// </summary>
	public class SelectableIdSubTitleItem : SelectableIdItem
	{
		public string SubTitle { get; set; }
	}
}
