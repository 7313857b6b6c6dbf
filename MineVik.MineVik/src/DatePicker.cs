using System;

namespace MineVik.MineVik
{
    /// <summary>
    /// Date picker that reports which parts of the date were picked (EMonthSelected, EDaySelected,
    /// EYearSelected, for the parts required) and limits the years to StartYear..EndYear in either
    /// order. Without arguments it is a plain date picker.
    /// </summary>
    public class DatePicker : Xamarin.Forms.DatePicker
    {
        readonly bool month_req, day_req, year_req;
        int start_year, end_year;

        public event EventHandler<EventArgs> EMonthSelected, EDaySelected, EYearSelected;

        public DatePicker() : this(true, true, true)
        {
        }

        public DatePicker(bool month_req, bool day_req, bool year_req)
        {
            this.month_req = month_req;
            this.day_req = day_req;
            this.year_req = year_req;
            // The platform dialog picks a whole date, so each required part counts as chosen.
            DateSelected += (sender, e) =>
            {
                if (this.month_req && EMonthSelected != null) EMonthSelected(this, EventArgs.Empty);
                if (this.day_req && EDaySelected != null) EDaySelected(this, EventArgs.Empty);
                if (this.year_req && EYearSelected != null) EYearSelected(this, EventArgs.Empty);
            };
        }

        public int StartYear
        {
            get { return start_year; }
            set { start_year = value; SetYears(); }
        }

        public int EndYear
        {
            get { return end_year; }
            set { end_year = value; SetYears(); }
        }

        /// <summary>
        /// The popup layer of the page the picker is on.
        /// </summary>
        public PopupWrapper PopupLayout { get; set; }

        void SetYears()
        {
            if (start_year <= 0 || end_year <= 0)
                return;
            MinimumDate = new DateTime(Math.Min(start_year, end_year), 1, 1);
            MaximumDate = new DateTime(Math.Max(start_year, end_year), 12, 31);
        }
    }
}
