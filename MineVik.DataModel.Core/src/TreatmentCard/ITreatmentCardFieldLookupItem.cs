/*
 * A lookup choice for a treatment card field, held as a string Value.
 */
namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardFieldLookupItem
    {
        string Value { get; set; }
    }
}
