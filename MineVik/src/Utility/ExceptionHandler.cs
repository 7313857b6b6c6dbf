using System;

namespace MineVik.Utility
{
  /// <summary>
  /// Centralized Exception handling and logging
  /// </summary>
  public class ExceptionHandler
  {
    /// <summary>
    /// Tag string for the Androind log message
    /// </summary>
    public static string Tag { get; set; }

		/// <summary>
		/// Delegate for application specific logging output functions
		/// </summary>
		public static SystemLogger Logger { get; set; }

    /// <summary>
    /// StackTraceInfo to log exception trace to a web server
    /// </summary>
    public static StackTraceInfo StackTrace { get; set; }

    /// <summary>
    /// Url to send exception informations via POST to
    /// </summary>
    public static string LogUrl { get; set; }

    /// <summary>
    /// Generic exception handling function that logs to the screen with an alert
    // window and logs to the Android system log through our logging delegate
    /// </summary>
    /// <param name="ex">Exception raised by the system</param>
    public static void HandleException(Exception ex, bool web_log = true)
    {
      // If logging fails, the catch falls back to a bare Logger.Error call instead of throwing
      // from here.
      try
      {
        // Output to the debug log for analysis
        string message = string.Format("Exception:{0}", ex.ToString());

        Debug.WriteLine("[EXCEPTION]" + message);

        if (Logger != null) 
        {
          Logger.Error(Tag, message);

        }

        // Web posts are rate-limited. time records the last post, and another is sent only after
        // more than 5 seconds.
        if (WebLogExceptionInfo(web_log))
        {
          // The time is stamped before posting, so a post that throws still starts the 5-second
          // quiet period.
          time = DateTime.Now;
          StackTrace.WebLogExceptionInfo(ShouldConvertToDictionary(), LogUrl, ex);
        }
      }
      catch
      {
				// Fall over and die handler
				if (Logger != null)
					Logger.Error(Tag, ex.ToString());
      }
    }

    /// <summary>
    /// Generic exception handling function that logs to the screen with an alert
    // window and logs to the Android system log through our logging delegate
    /// </summary>
    /// <param name="message">Message describing the exception</param>
    public static void HandleException(string message, bool web_log = true)
    {
      try
      {
        // Output to the debug log for analysis
        string exMessage = string.Format("Exception:{0}", message);

        Debug.WriteLine("[EXCEPTION]" + exMessage);

        if (Logger != null)
        {
          Logger.Error(Tag, exMessage);
        }

        if (WebLogExceptionInfo(web_log))
        {
          time = DateTime.Now;
          StackTrace.WebLogExceptionInfo(ShouldConvertToDictionary(), LogUrl, message);
        }
      }
      catch
      {
        // Fall over and die handler
        if (Logger != null)
          Logger.Error(Tag, message);
      }
    }

    /// <summary>
    /// Generic exception handling function that logs to the screen with an alert
    // window and logs to the Android system log through our logging delegate
    /// </summary>
    /// <param name="message">Format string of the message describing the exception</param>
    public static void HandleException(string message, bool web_log, params object[] args)
    {
      try
      {
        string formattedMessage = string.Format(message, args);

        // Output to the debug log for analysis
        string exMessage = string.Format("Exception:{0}", formattedMessage);

        Debug.WriteLine("[EXCEPTION]" + exMessage);

        if (Logger != null)
        {
          Logger.Error(Tag, exMessage);
        }

        if (WebLogExceptionInfo(web_log))
        {
          time = DateTime.Now;
          StackTrace.WebLogExceptionInfo(ShouldConvertToDictionary(), LogUrl, formattedMessage);
        }
      }
      catch
      {
        // Fall over and die handler
        if (Logger != null)
          Logger.Error(Tag, string.Format(message, args));
      }
    }
    /// <summary>
    /// The default is DateTime.MinValue, so the first exception eligible for web logging is not
    /// throttled.
    /// </summary>
    private static DateTime time = new DateTime();

    /// <summary>
    /// True only when Tag equals "MyOrtho". The result is passed as the first argument of
    /// StackTrace.WebLogExceptionInfo.
    /// </summary>
    private static bool ShouldConvertToDictionary()
    {
      return !string.IsNullOrEmpty(Tag) && Tag == "MyOrtho";
    }

    /// <summary>
    /// Check whether we should log the current exception at all
    /// </summary>
    private static bool WebLogExceptionInfo(bool web_log)
    {
      // All must hold: a LogUrl is set, the caller's web_log flag is true, StackTrace is
      // configured, and more than 5 seconds have passed since the last post.
      var deltaSeconds = (DateTime.Now - time).TotalSeconds;

      return !string.IsNullOrEmpty(LogUrl) && web_log && deltaSeconds > 5 && StackTrace != null;
    }
  }
}
