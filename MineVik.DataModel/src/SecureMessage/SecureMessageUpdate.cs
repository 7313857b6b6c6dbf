/*
 * Adds received and read times and redeclares Id as a non-nullable Guid. Code holding a
 * SecureMessageBase reference reads the hidden base Id instead.
 */
namespace MineVik.DataModel.SecureMessage
{
    using System;

    public class SecureMessageUpdate : SecureMessageBase
    {
        public new Guid Id { get; set; }
        public DateTime? Received { get; set; }
        public DateTime? Read { get; set; }
    }
}
