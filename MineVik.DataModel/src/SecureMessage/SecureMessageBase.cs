/*
 * Abstract base for the secure message shapes: an optional ID, recipient and sender IDs with their
 * type codes, and the message text.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System;
    
    public abstract class SecureMessageBase
    {
        public Guid? Id { get; set; }
        public Guid? RecipientId { get; set; }
        public string RecipientTypeCode { get; set; }
        public Guid? SenderId { get; set; }
        public string SenderTypeCode { get; set; }
        public string Text { get; set; }
    }
}
