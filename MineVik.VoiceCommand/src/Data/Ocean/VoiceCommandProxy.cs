/*
 * Posts a voice command as XML to the server's SendCommand endpoint and reads back a boolean
 * reply. Every exception goes to the exception handler and is reported as false.
 */
using System;
using System.Xml.Serialization;

using MineVik.Data.Core;
using MineVik.Data.Ocean;
using MineVik.Utility;
using MineVik.VoiceCommand.DataModel.Core;
using MineVik.VoiceCommand.DataModel;

namespace MineVik.VoiceCommand.Data.Ocean
{
    public class VoiceCommandProxy : ProxyBase
    {
        public VoiceCommandProxy(OceanServerSession ocean)
            : base(ocean)
        { }

        public bool SendCommand(DataModel.VoiceCommand command)
        {
            bool result = false;

            try
            {
                string commandStr = "/VoiceCommand/SendCommand";
                // The endpoint is BaseURL with the path appended as is, with no separator added.
                Uri apiUrl = new Uri(this.Ocean.BaseURL + commandStr);

                string xmlString = MineVik.Utility.SerializationHelpers.SerializeObjectToXmlString(command, null, string.Empty, "http://www.vendor.example", false);
                string responseString = this.Ocean.GetResponseString(apiUrl, xmlString);

                // A null or empty response leaves the result false and skips deserialization.
                if (responseString != null && responseString.Length > 0)
                {
                    result = MineVik.Utility.SerializationHelpers.DeserializeObjectFromXmlString<bool>(responseString);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }
    }
}
