/*
 * Carries employee data with an optional link to an EmployeeType record describing the role.
 */
using System;

namespace MineVik.DataModel.Employees
{
    public class DapiEmployee
    {
        public Guid? Id { get; set; }
        //Demographics
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        //Employee
        public Guid? EmployeeTypeId { get; set; }
        /// <summary>
        /// A single specialty id, stored separately from the SpecialtyTypeIds array and not kept in
        /// step with it.
        /// </summary>
        public int? SpecialtyTypeId { get; set; }
        /// <summary>Every specialty the employee works in; the schedule search filters providers by it.</summary>
        public int[] SpecialtyTypeIds { get; set; }

        //Relation
        public virtual EmployeeType EmployeeType { get; set; }
    }

    public class EmployeeType
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// IsAssistant and IsProvider are independent flags, so one type may set both or neither.
        /// </summary>
        public bool IsAssistant { get; set; }
        public bool IsProvider { get; set; }
    }

}
