/*
 * Uploaded file as raw bytes and name, with share ID and overwrite flag.
 */
namespace OblaRex.Mobile.DataModel.Documents
{
    public class EntityDocument
    {
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public string DocumentShareId { get; set; }
        public bool OverwriteFile { get; set; }
    }
}
