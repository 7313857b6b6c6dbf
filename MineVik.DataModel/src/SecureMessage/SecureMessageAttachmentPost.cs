/*
 * Attachment descriptor for posting; it adds an optional ID to the file name and MIME type.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System;

    public class SecureMessageAttachmentPost : SecureMessageAttachmentBase
    {
        public Guid? Id { get; set; }
    }
}
