namespace MineVik.DataModel.SecureMessage
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The full message as returned, adding the send time and the stored attachments.
    /// </summary>
    public class SecureMessage : SecureMessageUpdate
    {
        public bool? IsActive { get; set; }
        public bool? IsSecureMessage { get; set; }
        /// <summary>True when a user marked the received message unread again.</summary>
        public bool IsMarkedUnread { get; set; }
        public DateTime? Sent { get; set; }
        public List<SecureMessageAttachment> Attachments { get; set; }
    }
}
