/*
 * Adds an SMS-use flag to IPhoneNumber, so any IPhoneNumber2 can be used wherever an IPhoneNumber
 * is expected.
 */
namespace MineVik.DataModel.Core.Entities
{
    public interface IPhoneNumber2 : IPhoneNumber
    {
        bool UseForSMS { get; set; }
    }
}
