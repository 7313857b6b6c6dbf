/*
 * Message shape for posting; it adds a list of attachment descriptors to the base fields.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System;
    using System.Collections.Generic;

    public class SecureMessagePost : SecureMessageBase
    {
        public List<SecureMessageAttachmentPost> Attachments { get; set; }
    }
}
