using MineVik.MessagingServer.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace MineVik.MessagingServer
{
    /// <summary>Utility methods for reading and converting messaging payloads</summary>
    public static class MessagePayloadReader
    {
        /// <summary>Read the payload and convert it into the provided type</summary>
        /// <typeparam name="T">Object type to convert the payload into</typeparam>
        /// <param name="msg">The application event message</param>
        /// <returns>Retrieved object from the message</returns>
        public static T GetMessageData<T>(ApplicationEventMessage msg)
        {
            try
            {
                //Messages will always contain one item in this list
                //  so we'll just return the first element
                var payload = GetMessagePayLoad(msg);
                if (payload != null && payload.Count > 0)
                {
                    return JsonConvert.DeserializeObject<T>(payload[0]);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return default(T);
        }


        /// <summary>Read the message and get the payload of it</summary>
        /// <param name="msg">The application event message</param>
        /// <returns>String list of payload</returns>
        public static List<string> GetMessagePayLoad(ApplicationEventMessage msg)
        {
            try
            {
                if (!string.IsNullOrEmpty(msg?.Payload))
                {
                    return JsonConvert.DeserializeObject<List<string>>(msg.Payload);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return null;
        }
    }
}
