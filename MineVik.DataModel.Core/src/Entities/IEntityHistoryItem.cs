/*
 * A history entry as shown: a date, a full IEntityHistoryType object rather than a type ID, text
 * fields, audit fields and state flags.
 */
using System;

namespace MineVik.DataModel.Core.Entities
{

    public interface IEntityHistoryItem
    {
        string ID { get; set; }
        DateTime Date { get; set; }
        IEntityHistoryType Type { get; set; }
        string EntityID { get; set; }  // Xref: Patient ID, BillingDoctor ID, etc...
        string Notes { get; set; }
        string Subject { get; set; }
        string Topic { get; set; }
        string Body { get; set; }
        /// <summary>
        /// enumTextType is a plain Int32, so its type does not limit its range.
        /// </summary>
        Int32 enumTextType { get; set; }
        DateTime DateCreated { get; set; }
        string CreatedByEmpID { get; set; }
        DateTime DateUpdated { get; set; }
        string UpdatedByEmpID { get; set; }
        bool IsDeleted { get; set; }
        bool IsEditable { get; set; }
        /// <summary>
        /// IsLoaded and IsEditable are settable flags stored alongside the entry's data.
        /// </summary>
        bool IsLoaded { get; set; }
        String DocumentAttachment { get; set; }
    }
}
