using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// ViewCell whose list shows no press or selection highlight (platform NoHighlightViewCellRenderer).
	/// </summary>
	public class NoHighlightViewCell : ViewCell
	{
	}
}
