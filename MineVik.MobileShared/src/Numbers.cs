/*
 * Popup layout constants: title offsets, title font size and popup width.
 */
namespace MineVik.MobileShared
{
	public static class Numbers
	{
		public const int popup_title_xoffset = 20;
		public const int popup_title_yoffset = 20;
		public const int popup_title_font_size = 18;
		public const int popup_width_size = 300;
	}
}
