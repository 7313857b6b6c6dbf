/*
 * Messaging group member row linking an entity and phone to a group, with update data and unread
 * count.
 */
using System;

namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageGroupEntity
    {
        public Guid? Id { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? EntityId { get; set; }
        public Guid? EntityTypeId { get; set; }
        public Guid? PhoneId { get; set; }
        public Guid? UpdateByEmpID { get; set; }
        public string DisplayName { get; set; }
        public string RecordTypeCode { get; set; }
        private DateTime? _dateUpdated;
        public DateTime? DateUpdated
        {
            get
            {
                return _dateUpdated;
            }
            set
            {
                // A null value stays null; any other value is stamped Utc without shifting its
                // clock time.
                _dateUpdated = value.HasValue ? (DateTime?)DateTime.SpecifyKind(value.Value, DateTimeKind.Utc) : value;
            }
        }

        public bool? StatusSendTo { get; set; }
        public bool? IsActive { get; set; }
        /// <summary>
        /// A plain int, so an unset count reads 0.
        /// </summary>
        public int UnreadCount { get; set; }
    }
}
