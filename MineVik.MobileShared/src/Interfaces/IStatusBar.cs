/*
 * Status bar contract: set its Xamarin.Forms color, hide it or show it.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Interfaces
{
	public interface IStatusBar
	{
		void SetStatusColor (Color status_color);
		void HideStatusBar();
		void ShowStatusBar();
	}
}
