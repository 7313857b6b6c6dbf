/*
 * Pairs a success flag with message IDs; the list starts null.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageRead
    {
        public bool Success { get; set; }
        public List<Guid> MessageIds { get; set; }
    }
}
