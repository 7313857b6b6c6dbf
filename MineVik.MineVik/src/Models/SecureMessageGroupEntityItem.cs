/*
 * Display row for one secure message group entity, with its ids, type code, name, last message
 * time and unread count kept as text.
 */
using System;

namespace MineVik.MineVik.Models
{
    public class SecureMessageGroupEntityItem
    {
        public Guid EntityId { get; set; }
        public Guid EntityTypeId { get; set; }
        public string EntityTypeCode { get; set; }
        public string Name { get; set; }
        public string MsgTime { get; set; }
        public string UnreadCount { get; set; }
    }
}
