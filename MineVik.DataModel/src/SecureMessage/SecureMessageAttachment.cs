/*
 * Full attachment record: a required ID plus an optional size, write, view and creation times,
 * creator entity ID and active flag, on top of the file name and MIME type ID.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System;

    public class SecureMessageAttachment : SecureMessageAttachmentBase
    {
        public Guid Id { get; set; }
        public long? FileSize { get; set; }
        public DateTime? DateFileWritten { get; set; }
        public DateTime? DateViewed { get; set; }
        public Guid? CreatedByEntityId { get; set; }
        public DateTime? DateCreated { get; set; }
        public bool? IsActive { get; set; }
    }
}
