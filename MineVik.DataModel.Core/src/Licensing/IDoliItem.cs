/*
 * A licence item given as a code, an expiry date and a value, plus the enumeration of licence
 * points.
 */
using System;

namespace MineVik.DataModel.Core.Licensing
{
    public interface IDoliItem
    {
        string Code { get; set; }
        DateTime ExpDate { get; set; }
        string Value { get; set; }
    }

    /// <summary>
    /// Members take no explicit values, so each number in the trailing comments comes from
    /// declaration order; inserting or reordering a member shifts every later value, such as
    /// DM_2WaySms from 17.
    /// </summary>
    public enum enumMisarioLicensePoint
    {
        DM_TreatmentCard,           // 0
        DM_LightBar,                // 1
        DM_TimeClock,               // 2
        DM_Main,                    // 3
        DI_Main,                    // 4
        DMZFE_Main,                 // 5
        DMROI_Main,                 // 6
        AQ_Main,                    // 7
        DMSOS_Main,                 // 8
        DLS_Main,                   // 9
        DM_NoFinancials,            // 10
        DOMO_QSTN,                  // 11
        DOMO_AQ,                    // 12
        MO_MAIN,                    // 13
        DM_MultiSpec,               // 14
        DI_DOCUMENTORGANIZER,       // 15
        DM_SecureMessaging,         // 16
        DM_2WaySms,                 // 17
    }
}
