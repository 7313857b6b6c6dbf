/*
 * LogBase subclass whose Log override takes a message and writes nothing.
 */
namespace MineVik.Telemetry.Loggers
{
    public class EventLogger : LogBase
    {
        public override void Log(string message)
        {
        }
    }
}
