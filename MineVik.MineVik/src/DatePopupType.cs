/*
 * Date popup choices: a calendar, a non-calendar popup, or none.
 */
namespace MineVik.MineVik
{
    public enum DatePopupType
    {
        Calendar,
        Noncalendar,
        None
			
    }
}
