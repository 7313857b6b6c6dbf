/*
 * Hands out a new Employee as IEmployee.
 */
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Employees;

namespace MineVik.DataModel.Employees
{
    public class DataModelFactory
    { 
        public static IEmployee GetEmployee()
        {
            return new Employee();
        }
    }
}
