/*
 * A shared document: its file name, size and date, the owner entity, the entity it is shared with,
 * the share's ID and date, and a WebPath.
 */
using System;

namespace MineVik.DataModel.Core.Documents
{
    public interface IDocumentInfo
    {
        DateTime DateShared { get; set; }
        string DocumentID { get; set; }
        string DocumentShareID { get; set; }
        DateTime FileDate { get; set; }
        string FileName { get; set; }
        long FileSize { get; set; }
        string OwnerEntityID { get; set; }
        /// <summary>
        /// Entity types here are text codes, unlike the enumEntityType in IDocumentItem;
        /// EnumerationHelpers.EntityTypeFromCode can turn a code such as "PAT" into the enum.
        /// </summary>
        string OwnerEntityTypeCode { get; set; }
        string OwnerIndexName { get; set; }
        string OwnerName { get; set; }
        string SharedEntityID { get; set; }
        string SharedEntityTypeCode { get; set; }
        string WebPath { get; set; }
    }
}
