namespace MineVik.DataModel
{
    #region USING STATEMENTS

    using System;

    #endregion
    /// <summary>
    /// Base class for applications that use Date Range filters, like Patitent Analysis, and others.
    /// </summary>
    public class DateRange
    {
        /// <summary>
        /// Start date.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Description string for start and end date code (e.g. "This Month").
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Date range constructor.
        /// </summary>
        /// <param name="description">Range description</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        public DateRange(String description, DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
            Description = description;
        }
    }
}
