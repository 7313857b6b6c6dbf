/*
 * Shared constants: a page transition duration in milliseconds and a hex color for popup buttons.
 */
namespace MineVik.MobileShared
{
	public static class Constants
	{
		public const int PAGE_TRANSITION_ANIM_MS = 200;
		public const string POPUP_BUTTON_COLOR = "#007AFF";
	}
}
