/*
 * Holds one patient comment as plain properties: IDs, date and comment type as strings, billing
 * and location references, financial, treatment and editable flags, and a PatientCommentsViewModel
 * reference. It does not implement INotifyPropertyChanged, so bound views are not told when a
 * value changes after binding.
 */
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik.Models
{
    public class PatientCommentItem
    {
        public string ID { get; set; }
        public string PatID { get; set; }
        public string Date { get; set; }
        public string CommentTypeID { get; set; }
        public string CommentType { get; set; }
        public string Comment { get; set; }
        public string InsurenceID { get; set; }
        public string BillingPartyID { get; set; }
        public string BillingPartyOrPolicyName { get; set; }
        public string BillingPartyOrPolicyID { get; set; }
        public string LdgsCode { get; set; }
        public string LocID { get; set; }
        public string DlyID { get; set; }
        public string MonthID { get; set; }
        public string EmpID { get; set; }
        public bool IsAddFromPatientComments { get; set; }
        public bool IsFinancial { get; set; }
        public bool IsTreatment { get; set; }
        public string StID { get; set; }
        public string SpecialtyName { get; set; }
        public bool IsEditable { get; set; }
        /// <summary>
        /// Set by the code that builds the item; the empty constructor leaves this and every other
        /// property null or false.
        /// </summary>
        public PatientCommentsViewModel ViewModel { get; set; }

        public PatientCommentItem()
        {

        }
    }
}
