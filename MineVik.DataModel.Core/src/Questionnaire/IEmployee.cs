/*
 * Minimal employee identity: a string ID plus first and last names.
 */
namespace MineVik.DataModel.Core.Questionnaire
{
    public interface IEmployee
    {
        string ID { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
    }
}
