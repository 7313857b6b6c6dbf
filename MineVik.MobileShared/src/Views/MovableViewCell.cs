using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// ViewCell of a list whose rows can be moved.
	/// </summary>
	public class MovableViewCell : ViewCell
	{
	}
}
