/*
 * Employee is an Entity whose identity is its ID string.
 */
using MineVik.DataModel.Core.Employees;

namespace MineVik.DataModel.Employees
{
    public class Employee : Entities.Entity, IEmployee
    {
        public override string ToString()
        {
            if (string.IsNullOrEmpty(IndexName)) return ID;
            return IndexName;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact Employee type, so subclass instances never compare equal; two
            // null IDs do compare equal.
            if (obj == null || obj.GetType() != typeof(Employee)) { return false; }
            return ((Employee)obj).ID == ID;
        }

        public override int GetHashCode()
        {
            // Matches Equals: a null ID hashes to 0.
            return ID == null ? 0 : ID.GetHashCode();
        }
    }
}
