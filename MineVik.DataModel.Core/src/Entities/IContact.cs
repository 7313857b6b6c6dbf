/*
 * A contact record for an entity: its contact type as ID, code and description, names, address
 * fields, personal details, notes and audit fields.
 */
using System;

namespace MineVik.DataModel.Core.Entities
{
    public interface IContact
    {
        string EntityContactId { get; set; }        
        string RecordId { get; set; }
        string EntityContactTypeId { get; set; }
        string EntityContactTypeCode { get; set; }
        string EntityContactTypeDescription { get; set; }
        string Name { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string IndexName { get; set; }
        string Called { get; set; }
        string Salutation { get; set; }
        string Address { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string Gender { get; set; }        
        /// <summary>
        /// BirthDate is a non-nullable DateTime, so a missing date cannot be stored as null.
        /// </summary>
        DateTime BirthDate { get; set; }
        string Social { get; set; }
        string Correspondence { get; set; }        
        string Notes { get; set; }
        /// <summary>
        /// Index and Status are bytes, so each can hold only 0 to 255.
        /// </summary>
        byte Index { get; set; }
        DateTime DateCreated { get; set; }
        /// <summary>
        /// Employee IDs are Guid here, while IHistory and IEntityHistory store them as strings.
        /// </summary>
        Guid CreatedByEmpId { get; set; }
        DateTime DateUpdated { get; set; }
        Guid UpdatedByEmpId { get; set; }
        byte Status { get; set; }
    }
}
