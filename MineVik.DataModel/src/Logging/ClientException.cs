using System;

namespace MineVik.DataModel.Logging
{
    /// <summary>
    /// An exception the client reports to the web service: what was thrown, where, when and on
    /// which device.
    /// </summary>
    public class ClientException
    {
        public string Exception { get; set; }
        public string Stack { get; set; }
        public string ClassName { get; set; }
        public string MemberName { get; set; }
        public DateTime DateTimeUtc { get; set; }
        public string DeviceOS { get; set; }
        public string DeviceName { get; set; }

        public override string ToString()
        {
            return string.Format("{0:u} {1} ({2}) {3}.{4}: {5}{6}{7}", DateTimeUtc, DeviceName, DeviceOS, ClassName, MemberName,
                Exception, Environment.NewLine, Stack);
        }
    }
}
