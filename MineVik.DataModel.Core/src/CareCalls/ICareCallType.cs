/*
 * A care call type with a description and an int Index, plus the same Deleted, Dirty and
 * ExistsInDatabase flags as ICareCall.
 */
namespace MineVik.DataModel.Core.CareCalls
{
    public interface ICareCallType
    {
        string ID { get; set; }
        string Description { get; set; }
        int Index { get; set; }

        bool Deleted { get; set; }
        bool Dirty { get; set; }
        bool ExistsInDatabase { get; set; }
    }
}
