/*
 * Builds .NET culture information from the Android default locale and can apply it to the calling
 * thread.
 */
using System;
using System.Globalization;
using System.Threading;

using MineVik.MobileShared.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.Localize))]
namespace MineVik.MobileShared.Android
{
    public class Localize : ILocalize
    {
        public Localize() { }

        public CultureInfo GetCurrentCultureInfo()
        {
            // Java formats locales with underscores, e.g. "en_US", which becomes "en-US" for
            // CultureInfo.
            return new CultureInfo(Java.Util.Locale.Default.ToString().Replace("_", "-"));
        }

        public void SetLocale()
        {
            CultureInfo ci = GetCurrentCultureInfo();
            // Only the current thread changes; other threads keep their own culture.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public string GetRegionString()
        {
            // Returns "US" whatever the device locale is.
            return "US";
        }

        public string[] GetAllDateTimePatterns()
        {
            return GetCurrentCultureInfo().DateTimeFormat.GetAllDateTimePatterns();
        }
    }
}
