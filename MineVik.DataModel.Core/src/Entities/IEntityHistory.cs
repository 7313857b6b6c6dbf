/*
 * A history record for an entity, with creation and update audit fields, document and email text,
 * and fields for print and email status.
 */
using System;

namespace MineVik.DataModel.Core.Entities
{
    public interface IEntityHistory
    {
        string ID { get; set; }
        string EntityID { get; set; }
        string HistoryTypeId { get; set; }
        bool IsEmail { get; set; }
        /// <summary>
        /// Dates are nullable here; IHistory has the same fields but makes DateCreated non-nullable
        /// and adds HistoryTypeName.
        /// </summary>
        DateTime? DateCreated { get; set; }
        string CreatedByEmpID { get; set; }
        DateTime? DateUpdated { get; set; }
        string UpdatedByEmpID { get; set; }
        string SavedDocument { get; set; }
        DateTime? Datetime { get; set; }
        string Key { get; set; }
        string Description { get; set; }
        bool Deleted { get; set; }
        string EmailSubject { get; set; }
        string DocumentText { get; set; }
        bool Status { get; set; }
        /// <summary>
        /// The sta fields are nullable ints or strings, so each can be left unset.
        /// </summary>
        int? staManual { get; set; }
        string billName { get; set; }
        string insName { get; set; }
        string staPrintStatus { get; set; }
        int? staPrinted { get; set; }
        int? staEmailed { get; set; }
        string staEmailedTo { get; set; }
    }
}
