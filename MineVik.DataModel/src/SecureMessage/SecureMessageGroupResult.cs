/*
 * Holds a group ID with its member rows; Groups starts null.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageGroupResult
    {
        public Guid GroupId { get; set; }
        public List<SecureMessageGroupEntity> Groups { get; set; }
    }
}
