using System;
using MineVik.DataModel.Core.Patients;

namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A patient comment as the PatientComments service sends and takes it (JSON). One post adds,
    /// updates or deletes: an empty PcID adds, IsRemoved deletes.
    /// </summary>
    public class PatientCommentView : IPatientComment
    {
        public DateTime PcDate { get; set; }
        public Guid PcID { get; set; }
        public Guid? PatID { get; set; }
        public Guid? PctID { get; set; }
        public string PcText { get; set; }
        public Guid? PinsID { get; set; }
        public Guid? BillID { get; set; }
        public string LdgsCode { get; set; }
        public Guid? LocID { get; set; }
        public Guid? DlyID { get; set; }
        public Guid? MonthID { get; set; }
        public Guid? EmpID { get; set; }
        public byte PcAddFromPatientComments { get; set; }
        public byte PcIsFinancial { get; set; }
        public byte PcIsTreatment { get; set; }

        /// <summary>
        /// The specialty the comment belongs to; int.MaxValue as text means all specialties.
        /// </summary>
        public string StID { get; set; }
        /// <summary>
        /// "P" and a policy GUID, or "B" and a billing party GUID.
        /// </summary>
        public string BillingPartyOrPolicyID { get; set; }
        public bool IsEditable { get; set; }
        public bool IsDirty { get; set; }
        public bool IsRemoved { get; set; }
    }
}
