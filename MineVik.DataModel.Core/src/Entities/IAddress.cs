/*
 * A postal address held as five free-text strings, with no format rules.
 */
namespace MineVik.DataModel.Core.Entities
{
    public interface IAddress
    {
        string Street { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
    }
}
