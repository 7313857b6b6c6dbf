/*
 * Declares a class with no members beyond an empty constructor.
 */
namespace MineVik.Utility
{
    public class StringHelpers
    {
        public StringHelpers()
        {

        }
    }
}
