/*
 * Process-wide static settings read on every telemetry call. App, practice, user and device values
 * feed the property dictionary, while the flag, key and endpoint decide whether and where
 * envelopes are sent; changes apply from the next call.
 */
using MineVik.Telemetry.Loggers;

namespace MineVik.Telemetry
{
    public class TelemetryConfig
    {
        public static string PubAppName { get; set; }
        public static string PubAppVersion { get; set; }
        public static string PracticeId { get; set; }
        public static string UserId { get; set; }
        public static string UserName { get; set; }
        public static string DeviceType { get; set; }
        public static string DeviceOs { get; set; }
        public static string DeviceOsVersion { get; set; }
        public static string DeviceModel { get; set; }
        public static string DeviceIp { get; set; }
        public static string DeviceCity { get; set; }
        public static string DeviceStateOrProvidence { get; set; }
        public static string DeviceCountryRegion { get; set; }

        /// <summary>
        /// True by default; when false, AddTelemetryData returns false and sends nothing.
        /// </summary>
        public static bool AllowTelemetryLogging { get; set; } = true;

        public static string InstrumentationKey { get; set; }

        public static string ApplicationInsightsRootUri { get; set; }


        /// <summary>
        /// None by default, so HandleExceptionMsg writes nothing until this is File.
        /// </summary>
        public static LogTarget ExceptionLogType = LogTarget.None;
    }
}
