/*
 * Abstract logger with one method per severity, each taking a tag and a message.
 */
namespace MineVik.Utility
{
	public abstract class SystemLogger
	{
		public abstract void Error(string tag, string message);
		public abstract void Info(string tag, string message);
		public abstract void Debug(string tag, string message);
		public abstract void Warn(string tag, string message);
	}
}
