namespace MineVik.MineVik.Models
{
    /// <summary>
    /// One balance summary line with its amounts already formatted as currency.
    /// </summary>
    public class BalanceSummaryItem
    {
        public string Title { get; set; }
        public string PatientAmount { get; set; }
        public string InsAmount { get; set; }
        public string TotalAmount { get; set; }
    }
}
