/*
 * One filter choice: a FilterType tag, a name, and status, date range and employee values.
 */
using MineVik.DataModel.CareCalls;

namespace MineVik.MineVik.ViewModels
{
	public struct FilterOption
	{
		public FilterType type;
		public string	  type_name;
		public CareCallStatus		type_status;
		public CareCallDateRange	type_dateRange;
		public DataModel.Employees.Employee	type_employee;

	}
}
