using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// ScrollView shown without scroll bars by the platform BarlessScrollViewRenderer.
	/// </summary>
	public class BarlessScrollView : ScrollView
	{
	}
}
