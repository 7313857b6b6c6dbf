namespace MineVik.MineVik.Models
{
    /// <summary>
    /// A message attachment thumbnail waiting for the download queue to be free.
    /// </summary>
    public class PendingThumbnailDownload
    {
        public string FileExtension { get; set; }
        public string MessageId { get; set; }
        public string AttachmentId { get; set; }
    }
}
