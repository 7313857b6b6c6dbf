/*
 * Stroke styles for drawn lines: solid, dotted or dashed.
 */
namespace MineVik.MobileShared.Views
{
	public enum StrokeType
	{
		Solid,
		Dotted,
		Dashed
	}
}
