using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Rounded frame that holds one piece of content; popups and cards build on it.
	/// </summary>
	public class Card : Frame
	{
	}
}
