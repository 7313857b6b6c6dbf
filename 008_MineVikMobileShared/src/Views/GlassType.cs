namespace MineVik.MobileShared.Views
{
	public enum GlassType
	{
		Black,
		White,
		Aquarium
	}
}
