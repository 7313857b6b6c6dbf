/*
 * One balance line with patient, insurance and total amounts; TotalBalance is stored, not computed
 * from the other two.
 */
namespace MineVik.DataModel.Core.Financial
{
    public interface IBalanceSummaryLine
    {
        string Description { get; set; }
        decimal PatientBalance { get; set; }
        decimal InsuranceBalance { get; set; }
        decimal TotalBalance { get; set; }
    }
}
