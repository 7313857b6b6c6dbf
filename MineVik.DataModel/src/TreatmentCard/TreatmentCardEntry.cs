/*
 * Implements ITreatmentCardEntry as a plain property bag for one treatment card entry, with its
 * field values held in a dictionary.
 */
using MineVik.DataModel.Core.TreatmentCard;
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.TreatmentCard
{
  public class TreatmentCardEntry : ITreatmentCardEntry
  {
    public string ID { get; set; }

    public string PatientID { get; set; }

    public string LayoutID { get; set; }

    public DateTime DateTime { get; set; }

    public string DateTimeFormatted { get; set; }

    public enumTxCardEntryType EntryType { get; set; }

    public string EntryTypeCode { get; set; }

    public string Text { get; set; }

    public string AppointmentID { get; set; }

    /// <summary>
    /// Starts as an empty dictionary, so Fields is non-null on a new entry, but the setter accepts
    /// any value, null included.
    /// </summary>
    private Dictionary<string, ITreatmentCardEntryField> _Fields = new Dictionary<string, ITreatmentCardEntryField>();
    public Dictionary<string, ITreatmentCardEntryField> Fields
    {
      get { return this._Fields; }
      set { this._Fields = value; }
    }
  }
}
