using System.IO;

namespace MineVik.Telemetry.Loggers
{
    public class FileLogger : LogBase
    {
        public string filePath = @"C:\MisarioTelemetryProcessorLog.txt";
        public override void Log(string message)
        {
            lock (lockObj)
            {
                // A StreamWriter opened with only a path replaces the file, so the file holds just
                // the latest message.
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    writer.WriteLine(message);
                    writer.Close();
                }
            }
        }
    }
}
