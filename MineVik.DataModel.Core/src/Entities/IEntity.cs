/*
 * Base contract for a person-like entity, which IDoctor and IPatient extend.
 */
using System;

namespace MineVik.DataModel.Core.Entities
{
    public interface IEntity
    {
        string ID { get; set; }
        string Name { get; set; }
        string IndexName { get; set; }
        string Called { get; set; }
        IAddress Address { get; set; }
        DateTime BirthDate { get; set; }
        /// <summary>
        /// BirthDateFormatted is a separate settable string, so nothing here keeps it in step with
        /// BirthDate.
        /// </summary>
        string BirthDateFormatted { get; set; }
        string Gender { get; set; }
        string DefaultPhoneNumber { get; set; }
        string DefaultEmail { get; set; }
        string OtherID { get; set; }
    }
}
