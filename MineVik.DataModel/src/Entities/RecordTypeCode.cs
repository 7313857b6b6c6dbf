/*
 * Enum of lowercase record type codes; none is 0, the default.
 */
namespace MineVik.DataModel.Entities
{
    public enum RecordTypeCode
    {
        none, pat, bill,
        pers, doc, emp, school,
        other, entcon, abook, phone
    }
}
