using Xamarin.Forms;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MineVik
{
	/// <summary>
	/// Trace.
	/// </summary>
	public class Trace
	{
		#region Static public functions
		/// <summary>
		/// Writes the message only if the condition is true.
		/// </summary>
		/// <param name="condition">Condition.</param>
		/// <param name="tag">Tag.</param>
		/// <param name="message">Message.</param>
		public static void WriteLineIf(bool condition, string tag, string message)
		{
			// The tag and message go through unchanged, so the message is still run through
			// string.Format with no arguments.
			if (condition) {
				Trace.WriteLine(tag, message);
			}
		}
		/// <summary>
		/// Writes the contents of the formatted message to the platform logfile (text file).
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="args">Arguments.</param>
		public static void WriteLine(string tag, string message, params object[] args)
		{
			// Returns before formatting, so when logging is off a bad format string costs nothing
			// and throws nothing.
			if (!Program.LoggingEnabled)
				return;
			
			// Braces in the message are read as format items; a literal brace with no matching
			// argument throws FormatException.
			var m = string.Format("Message:{0}", string.Format(message, args));

			DependencyService.Get<ILogger>().WriteLine(tag, m);
		}

		/// <summary>
		/// Writes the contents of the formatted message to the platform logfile (text file) even if the user does not have explicitly enabled logging.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="args">Arguments.</param>
		public static void AlwaysWriteLine(string tag, string message, params object[] args)
		{
			// This ignores the logging setting; use it only for entries that must be kept.
			var m = string.Format("Message:{0}", string.Format(message, args));

			DependencyService.Get<ILogger>().WriteLine(tag, m);
		}

		public static void TimerWriteLine(string tag, string message)
		{
			if (!Program.LoggingEnabled)
				return;
			
			DependencyService.Get<ILogger>().TimerWriteLine(tag, message);
		}

		/// <summary>
		/// Logs the file path.
		/// </summary>
		/// <returns>The file path.</returns>
		public static string LogFilePath()
		{
			return DependencyService.Get<ILogger>().LogFilePath();
		}

		/// <summary>
		/// Clears the log file.
		/// </summary>
		public static void ClearLogFile()
		{
			DependencyService.Get<ILogger>().ClearLogFile();
		}
		#endregion
	}
}
