/*
 * Fetches messaging server settings from the ocean's base URL and deserializes the JSON reply,
 * returning null when the reply is empty or any step fails.
 */
using MineVik.DataModel.MessagingServer;
using MineVik.Utility;
using Newtonsoft.Json;
using System;


namespace MineVik.Data.Ocean
{
    public class MessagingServerProxy : ProxyBase
    {
        public MessagingServerProxy(OceanBase ocean)
            : base(ocean)
        {

        }

        public MessagingServerInfo GetMessagingServerInfo()
        {
            MessagingServerInfo result = null;

            try
            {
                string relativeUri = "/dapi/MessagingServerInfo";

                // The path is joined by plain string concatenation, so a BaseURL ending in '/'
                // yields '//dapi'.
                Uri fullUri = new Uri(this.Ocean.BaseURL.ToString() + relativeUri);

                string s = this.Ocean.GetResponseString(fullUri);
                if (!string.IsNullOrEmpty(s))
                {
                    result = JsonConvert.DeserializeObject<MessagingServerInfo>(s);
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
