/*
 * Fields shared by attachment shapes: a file name and an optional MIME type ID.
 */
namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageAttachmentBase
    {
        public string FileName { get; set; }
        public int? MimeTypeId { get; set; }
    }
}
