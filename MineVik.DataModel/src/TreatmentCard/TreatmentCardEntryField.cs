/*
 * Implements ITreatmentCardEntryField as a property bag linking field and entry IDs to text and
 * two integer colors.
 */
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard
{
  public class TreatmentCardEntryField : ITreatmentCardEntryField
  {
    public string FieldID { get; set; }

    public string EntryID { get; set; }

    public string ValueText { get; set; }

    public int ForeColor { get; set; }

    public int BackColor { get; set; }
  }
}
