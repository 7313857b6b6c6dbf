/*
 * Selects whether a separator runs vertically or horizontally.
 */
namespace MineVik.MobileShared.Views
{
	public enum SeparatorOrientation
	{
		Vertical,
		Horizontal
	}
}
