using System;

namespace MineVik.MessagingServer.Models
{
    public class ApplicationEventMessage
    {
        public Guid Id { get; set; }
        public DateTime DateTime { get; set; }

        //referenced by the numeric value and not by the string representation of it
        public int Type { get; set; }
        public string GroupKey { get; set; }
        public string Payload { get; set; }

        /// <summary>
        /// Type prints as its number, not as a MessageType name.
        /// </summary>
        public override string ToString() =>
            $"Id:{Id}, DateTime:{DateTime}, Type:{Type}, GroupKey:{GroupKey}, Payload:{Payload}";
    }
}
