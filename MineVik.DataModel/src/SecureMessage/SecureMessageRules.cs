/*
 * Carries secure message limits (thumbnail length, attachment count, message length, file name
 * length) and the allowed MIME types, each with an optional ID, a name and an extension.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System.Collections.Generic;

    public class SecureMessageRules
    {
        public int MaxThumbnailLength { get; set; }
        public int MaxAttachmentCount { get; set; }
        public int MaxMessageLength { get; set; }
        public int MaxFileNameLength { get; set; }
        /// <summary>
        /// Initialized to an empty list, so a new instance never has a null MimeTypes.
        /// </summary>
        public List<MimeType> MimeTypes { get; set; } = new List<MimeType>();
    }

    public class MimeType
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
    }
}
