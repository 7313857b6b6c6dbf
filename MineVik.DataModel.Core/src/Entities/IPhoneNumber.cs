/*
 * A phone number with an int Index and a description, all stored as plain values.
 */
namespace MineVik.DataModel.Core.Entities
{
    public interface IPhoneNumber
    {
        int Index { get; set; }
        string Description { get; set; }
        string Number { get; set; }
    }
}
