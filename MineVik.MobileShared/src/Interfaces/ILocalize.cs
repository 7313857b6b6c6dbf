/*
 * Localization contract: current culture, region string, locale setup and every date-time pattern.
 */
using System.Globalization;

namespace MineVik.MobileShared.Interfaces
{
	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo ();
		string GetRegionString ();
		void SetLocale ();
		string[] GetAllDateTimePatterns ();
	}
}
