namespace MineVik.MobileShared.Views
{
	public enum ShapeType
	{
		Box,
		Circle,
		CircleIndicator
	}
}
