/*
 * Adds SMS send data to SecureMessageBase: phone, location, provider IDs and send time.
 */
using System;

namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageSMSPost : SecureMessageBase
    {
        public Guid? PhoneNumberId { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? ProviderId { get; set; }
        /// <summary>
        /// Not nullable and not stamped as UTC, so when unset it reads DateTime.MinValue.
        /// </summary>
        public DateTime DateToSend { get; set; }
    }
}
