/*
 * One patient treatment card entry, tied to a layout and an appointment by string IDs, with its
 * values held in Fields keyed by string.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardEntry
    {
        string ID { get; set; }
        string PatientID { get; set; }
        string LayoutID { get; set; }
        DateTime DateTime { get; set; }
        string DateTimeFormatted { get; set; }
        enumTxCardEntryType EntryType { get; set; }
        string EntryTypeCode { get; set; }
        string Text { get; set; }
        string AppointmentID { get; set; }
        Dictionary<string, ITreatmentCardEntryField> Fields { get; set; }
    }
}
