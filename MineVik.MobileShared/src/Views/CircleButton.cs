using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Button drawn as a circle by the platform CircleButtonRenderer.
	/// </summary>
	public class CircleButton : Button
	{
	}
}
