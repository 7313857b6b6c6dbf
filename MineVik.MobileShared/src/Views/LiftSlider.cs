using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Slider whose Value the platform LiftSliderRenderer sets only when the finger lifts, so ValueChanged fires once per drag.
	/// </summary>
	public class LiftSlider : Slider
	{
	}
}
