using System;
using System.Collections.Generic;

namespace MineVik.MessagingServer.Logging
{
    /// <summary>Logger to add log entries from resources to the logger sink</summary>
    public class LogEntry
    {
        /// <summary>Timestamp of when the logging was executed</summary>
        public DateTime DateTime { get; set; } = System.DateTime.Now;
        /// <summary>Log entry message</summary>
        public string Message { get; set; }

        /// <summary>Concatenated log fields</summary>
        /// <returns>Log entry fields concatenated in a string</returns>
        public override string ToString()
        {
            // The timestamp is local time, since DateTime defaults to Now, in 24-hour form with no
            // zone. The tab separates it from the message.
            return $"{DateTime:yyyy-MM-dd HH:mm:ss}\t{Message}";
        }
    }

    /// <summary>Logging utility class</summary>
    public static class Logger
    {
        /// <summary>List of installed sinks</summary>
        public static List<ILogger> Loggers = new List<ILogger>();

        /// <summary>Writes log information to each logger</summary>
        /// <param name="info">Log information to be written to log file</param>
        public static void LogEvent(string info)
        {
            // With no sinks installed, the event is dropped. An exception from one sink ends the
            // loop, so later sinks miss the event. Changing Loggers during the loop throws
            // InvalidOperationException.
            foreach (var logger in Loggers)
            {
                logger.LogEvent(info);
            }
        }

        /// <summary>Writes a log entry to each logger</summary>
        /// <param name="entry">Log entry to be written to log file</param>
        public static void LogEntry(LogEntry entry)
        {
            // Entries follow the same rules as LogEvent: no sinks means no output, and the first
            // sink to throw stops the rest.
            foreach (var logger in Loggers)
            {
                logger.LogEntry(entry);
            }
        }
    }

    /// <summary>Interface for installable log sinks</summary>
    public interface ILogger
    {
        /// <summary>Logs a message as a log event</summary>
        /// <param name="info">string to be logged</param>
        void LogEvent(string info);

        /// <summary>Logs a log entry object</summary>
        /// <param name="entry">LogEntry object to be logged</param>
        void LogEntry(LogEntry entry);
    }
}
