using System;
using MineVik.DataModel.Core.CareCalls;

namespace MineVik.DataModel.CareCalls
{
    public class DataModelFactory
    {
        /// <summary>
        /// Each call returns a new, unshared instance behind its interface.
        /// </summary>
        public static ICareCall GetCareCall()
        {
            return new CareCall();
        }

        public static ICareCallInfo GetCareCallInfo()
        {
            return new CareCallInfo();
        }

        public static ICareCallType GetCareCallType()
        {
            return new CareCallType();
        }

        public static ICareCallPhoneNumber GetCareCallPhoneNumber()
        {
            return new CareCallPhoneNumber();
        }
    }

    /// <summary>
    /// A display title paired with a status; equality compares only Status, so two entries with
    /// different titles still match.
    /// </summary>
    public class CareCallStatus
    {
        public string Title { get; set; }
        public eCareCallStatus Status { get; set; }

        public override string ToString()
        {
            return string.Format(this.Title);
        }

        /// <summary>
        /// Returns false for a null argument. GetHashCode
        /// is not overridden, so hashed collections do not follow this equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(CareCallStatus))
            {
                return this.Status == ((CareCallStatus)obj).Status;
            }
        
            return false;
        }
    }

    /// <summary>
    /// A named date span; equality compares only StartDate and EndDate, never Title.
    /// </summary>
    public class CareCallDateRange
    {
        public string Title { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public override string ToString()
        {
            return string.Format(this.Title);
        }

        /// <summary>
        /// Returns false for a null argument; a subclass instance is never equal because the type
        /// must match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(CareCallDateRange))
            {
                return ((this.StartDate == ((CareCallDateRange)obj).StartDate) && (this.EndDate == ((CareCallDateRange)obj).EndDate));
            }

            return false;
        }
    }
}
