/*
 * One balance summary line plus its factory.
 */
using MineVik.DataModel.Core.Financial;

namespace MineVik.DataModel.Financial
{
    public class DataModelFactory
    {
        public static IBalanceSummaryLine GetBalanceSummaryLine()
        {
            return new BalanceSummaryLine();
        }
    }

    public class BalanceSummaryLine : IBalanceSummaryLine
    {
        public string Description { get; set; }
        public decimal PatientBalance { get; set; }
        public decimal InsuranceBalance { get; set; }
        /// <summary>
        /// Stored as given; it is not computed from the patient and insurance balances.
        /// </summary>
        public decimal TotalBalance { get; set; }
    }
}
