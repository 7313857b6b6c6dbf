/*
 * Logging contract: write tagged or timed lines, read the log path, or clear the log.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface ILogger
	{
		void ClearLogFile();
		string LogFilePath();
		void WriteLine (string tag, string message);
		void TimerWriteLine (string tag, string message);
	}
}
