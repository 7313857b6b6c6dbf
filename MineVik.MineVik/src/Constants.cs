/*
 * Page transition time in milliseconds and a hex popup button color.
 */
using System;

namespace MineVik.MineVik
{
    public static class Constants
    {
        public const int PAGE_TRANSITION_ANIM_MS = 200;
        public const String POPUP_BUTTON_COLOR = "#007AFF";
    }
}
