/*
 * Returns a result flag with a list of messages; each message has a type of Normal or Exception, a
 * font size and text.
 */
namespace MineVik.DataModel
{
    using System.Collections.Generic;
    public class RequestResponse2
    {
        public bool Result { get; set; }
        public List<Message> Messages { get; set; }

        public class Message
        {
            public Response2Type Type { get; set; }
            public int FontSize { get; set; }
            public string MessageStr { get; set; }
        }

        public enum Response2Type
        {
            Normal = 0,
            /// <summary>
            /// FATAL below shares the value 1 with Exception, so a value of 1 may print as either
            /// name.
            /// </summary>
            Exception = 1,
            /// <summary>The name the patient sign-in page reads an exception entry by.</summary>
            FATAL = Exception
        }
    }
}
