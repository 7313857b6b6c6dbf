/*
 * Abstract logger whose subclasses lock on lockObj while they write.
 */
namespace MineVik.Telemetry.Loggers
{
    public abstract class LogBase
    {
        protected readonly object lockObj = new object();
        public abstract void Log(string message);
    }
}
