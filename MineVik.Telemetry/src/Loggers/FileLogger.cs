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
                // A StreamWriter opened with append set to true adds to the file, so earlier
                // messages are kept.
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    writer.WriteLine(message);
                    writer.Close();
                }
            }
        }
    }
}
