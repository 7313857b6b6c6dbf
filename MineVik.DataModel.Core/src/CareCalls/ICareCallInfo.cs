/*
 * Contract for a care call as shown, with names and phone details in text where ICareCall keeps
 * IDs such as PhoneNumberID and AssignedEmpID.
 */
using System;

namespace MineVik.DataModel.Core.CareCalls
{
    public interface ICareCallInfo
    {
        string ID { get; set; }

        string IndexName { get; set; }	//name of patient/doctor/person

        string PhonePersonName { get; set; }
        string PhonePersonType { get; set; }
        string PhonePersonRelation { get; set; }
        string PhoneNumberType { get; set; }
        string PhoneNumber { get; set; }

        DateTime CareCallDate { get; set; }
        string CareCallTypeID { get; set; }

        string RecID { get; set; }
        /// <summary>
        /// RecType is a string here, where ICareCall holds RecTypeID.
        /// </summary>
        string RecType { get; set; }

        eCareCallStatus CareCallStatus { get; set; }
        DateTime DateCareCallStatusChanged { get; set; }
        string EnteredByEmpID { get; set; }
        DateTime DateUpdated { get; set; }
        string UpdatedByEmpID { get; set; }

        string Notes { get; set; }

        string AssignedEmployeeName { get; set; }
        /// <summary>
        /// PhoneUseForSMS carries the phone's SMS flag alongside the number and its type.
        /// </summary>
        bool PhoneUseForSMS { get; set; }
    }
}
