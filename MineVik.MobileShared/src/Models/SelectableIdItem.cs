namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// A pickable row with the ID of what it stands for.
	/// </summary>
	public class SelectableIdItem : SelectableItem
	{
		public string Id { get; set; }
	}
}
