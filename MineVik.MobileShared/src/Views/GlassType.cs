/*
 * Nine glass styles, numbered 0 to 8 in declared order.
 */
namespace MineVik.MobileShared.Views
{
	public enum GlassType
	{
		Black,
		White,
		Aquarium,
		Glass100,
		Light,
		Opaque,
		Primary,
		Secundary,
		Shine
	}
}
