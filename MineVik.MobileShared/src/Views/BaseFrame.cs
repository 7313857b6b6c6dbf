using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Frame the app's pages use for bordered blocks of content.
	/// </summary>
	public class BaseFrame : Frame
	{
	}
}
