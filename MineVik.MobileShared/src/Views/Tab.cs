using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// One tab of a TabContainer: its title and background colour.
	/// </summary>
	public class Tab
	{
		public string Title { get; set; }

		public Color Color { get; set; }
	}
}
