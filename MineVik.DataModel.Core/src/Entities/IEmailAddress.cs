/*
 * An email address as one string, with no format rule here.
 */
namespace MineVik.DataModel.Core.Entities
{
    public interface IEmailAddress
    {
        string Address { get; set; }
    }
}
