/*
 * Two transfer shapes keyed by message and attachment GUIDs: one carries an attachment's raw
 * bytes, the other reports whether an upload succeeded.
 */
using System;

namespace MineVik.DataModel.SecureMessage
{
    public class AttachmentData
    {
        public Guid MessageId { get; set; }
        public Guid AttachmentId { get; set; }
        public byte[] Data { get; set; }
    }

    public class AttachmentUploadResult
    {
        public Guid MessageId { get; set; }
        public Guid AttachmentId { get; set; }
        public bool Result { get; set; }
    }
}
