using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// A page of a PageTabbedLayout: the view shown in its carousel, titled on its tab.
	/// </summary>
	public class CarouselPage : ContentView
	{
		public string Title { get; set; }
	}
}
