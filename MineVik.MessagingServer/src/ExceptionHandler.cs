using MineVik.MessagingServer.Logging;
using System;

namespace MineVik.MessagingServer
{
    /// <summary>
    /// Exception Utility
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Handle an exception: used alone when you're logging all exceptions to the same place
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void HandleException(Exception ex)
        {
            // Log the exception to all the configured outputs.
            Logger.LogEvent(ex.ToString());
        }

        /// <summary>
        /// Handle an exception: used with additional info
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="additionalInfo">Additional information appended to the log entry</param>
        public static void HandleException(Exception ex, string additionalInfo)
        {
            // Log the exception to all the configured outputs.
            Logger.LogEvent(ex.ToString() + " - " + additionalInfo);
        }

    }
}
