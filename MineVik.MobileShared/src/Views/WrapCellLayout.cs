using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// The view a list cell shows, holding the cell it belongs to (CellParent).
	/// </summary>
	public class WrapCellLayout : ContentView
	{
		public Cell CellParent { get; set; }
	}
}
