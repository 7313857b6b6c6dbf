using System;

namespace MineVik.Telemetry
{
    public enum LogTarget
    {
        None,
        File
    }
}

namespace MineVik.Telemetry.Loggers
{
    public static class LogHelper
    {
        private static LogBase logger;
        private static readonly object logLock = new object();

        public static void Log(LogTarget target, string message)
        {
            if (target == LogTarget.File)
            {
                // A new FileLogger is created for every message. The static field holds only the
                // last one.
                lock (logLock)
                {
                    logger = new FileLogger();
                    logger.Log(message);
                }
            }
        }

        /// <summary>
        /// This method will be used by all the library methods whenever any exceptions
        /// are handled by them. This method will use the Exception log target and save
        /// the exception details to it.
        /// </summary>
        public static void HandleExceptionMsg(string message)
        {
            // With None, nothing is logged. Messages are prefixed with the UTC time, which is
            // formatted using the current culture.
            if (!TelemetryConfig.ExceptionLogType.Equals(LogTarget.None))
            {
                Log(TelemetryConfig.ExceptionLogType, string.Format("{0} - {1}", DateTime.UtcNow, message));
            }
        }
    }
}
