/*
 * Callbacks a page receives when navigation arrives at or leaves it.
 */
namespace MineVik.MineVik
{
	public interface IPageNavigation
	{
		void OnNavigatedTo(NavigationEventArgs args);
		void OnNavigatedFrom(NavigationEventArgs args);
	}
}
