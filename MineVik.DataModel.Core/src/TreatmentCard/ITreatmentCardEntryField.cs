/*
 * One value within an entry: its field and entry IDs, its text, and fore and back colors.
 */
namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardEntryField
    {
        string FieldID { get; set; }
        string EntryID { get; set; }
        string ValueText { get; set; }
        int ForeColor { get; set; }
        int BackColor { get; set; }
    }
}
