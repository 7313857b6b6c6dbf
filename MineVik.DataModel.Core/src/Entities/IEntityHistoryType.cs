/*
 * A history type with a code, a description and an Int32 Index, plus audit fields and flags;
 * IEntityHistoryItem.Type holds one of these.
 */
using System;

namespace MineVik.DataModel.Core.Entities
{
    public interface IEntityHistoryType
    {
        string ID { get; set; }
        string Code { get; set; }
        string Description { get; set; }
        Int32 Index { get; set; }
        bool IsSystemInternal { get; set; }
        DateTime DateCreated { get; set; }
        string CreatedByEmpID { get; set; }
        DateTime DateUpdated { get; set; }
        string UpdatedByEmpID { get; set; }
        bool IsDeleted { get; set; }
        bool IsLoaded { get; set; }
    }
}
