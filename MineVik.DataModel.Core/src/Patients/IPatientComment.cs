/*
 * Declares a comment record: date, text, its own Guid key, and nullable Guid links to other
 * records.
 */
using System;

namespace MineVik.DataModel.Core.Patients
{
    public interface IPatientComment
    {
        DateTime PcDate { get; set; }
        Guid PcID { get; set; }
        Guid? PatID { get; set; }
        Guid? PctID { get; set; }
        string PcText { get; set; }
        Guid? PinsID { get; set; }
        Guid? BillID { get; set; }
        string LdgsCode { get; set; }
        Guid? LocID { get; set; }
        Guid? DlyID { get; set; }
        Guid? MonthID { get; set; }
        Guid? EmpID { get; set; }
        /// <summary>
        /// These flags are bytes, not bools, and no value range is enforced here.
        /// </summary>
        byte PcAddFromPatientComments { get; set; }
        byte PcIsFinancial { get; set; }
        byte PcIsTreatment { get; set; }
    }
}
