/*
 * Contract for one care call as stored: IDs for its type, record, employees and phone number, plus
 * its status and the times the status and record changed.
 */
using System;

namespace MineVik.DataModel.Core.CareCalls
{
    public interface ICareCall
    {
        string ID { get; set; }
        DateTime CareCallDate { get; set; }
        string CareCallTypeID { get; set; }
        string RecID { get; set; }
        string RecTypeID { get; set; }
        /// <summary>
        /// CareCallStatus is an eCareCallStatus, so its zero value is Open.
        /// </summary>
        eCareCallStatus CareCallStatus { get; set; }
        DateTime DateCareCallStatusChanged { get; set; }
        string EnteredByEmpID { get; set; }
        DateTime DateUpdated { get; set; }
        string UpdatedByEmpID { get; set; }
        string Notes { get; set; }
        string AssignedEmpID { get; set; }
        string PhoneNumberID { get; set; }
        /// <summary>
        /// Deleted, Dirty and ExistsInDatabase are settable state flags kept beside the data; the
        /// interface itself sets none of them.
        /// </summary>
        bool Deleted { get; set; }
        bool Dirty { get; set; }
        bool ExistsInDatabase { get; set; }
    }
}
