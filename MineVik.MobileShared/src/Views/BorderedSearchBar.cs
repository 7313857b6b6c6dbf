namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// BaseSearchBar drawn with a border.
	/// </summary>
	public class BorderedSearchBar : BaseSearchBar
	{
	}
}
