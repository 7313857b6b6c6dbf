/*
 * Eight shapes, numbered 0 to 7; the thumbnail delete button uses Circle.
 */
namespace MineVik.MobileShared.Views
{
	public enum ShapeType
	{
		Box,
		Circle,
		CircleIndicator,
		Oval,
		OvalHorizontal,
		Rectangle,
		RoundedRectangle,
		Star
	}
}
