using Xamarin.Forms;

namespace MineVik.MobileShared
{
	/// <summary>
	/// ListView of option rows. GetCell gives the view of the row that shows an item.
	/// </summary>
	public class OptionItemListView : ListView
	{
		public object GetCell(object item)
		{
			if (item == null)
				return null;

			var index = TemplatedItems.GetGlobalIndexOfItem(item);

			return index < 0 ? null : (TemplatedItems[index] as ViewCell)?.View;
		}
	}
}
