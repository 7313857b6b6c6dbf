/*
 * Request body for marking messages, with target employees, entity context and two flags.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.SecureMessage
{
    public class ReadUnreadDto
    {
        public Dictionary<Guid, bool> MessageIds { get; set; }
        /// <summary>
        /// Defaults to true, and NoResponseNeeded to false rather than null.
        /// </summary>
        public bool SendInternal { get; set; } = true;
        public IEnumerable<Guid> MarkForEmpIds { get; set; }
        public Guid? CurrentEmpId { get; set; }
        public Guid? InstanceId { get; set; }
        public Guid? EntityId { get; set; }
        public Guid? EntityTypeId { get; set; }
        public bool? NoResponseNeeded { get; set; } = false;
    }
}
