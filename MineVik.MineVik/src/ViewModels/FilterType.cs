/*
 * Filter kinds: status, date range or employee, numbered 0 to 2.
 */
namespace MineVik.MineVik.ViewModels
{
	public enum FilterType
	{
		Status = 0,
		DateRange = 1,
		Employee = 2
	}
}
