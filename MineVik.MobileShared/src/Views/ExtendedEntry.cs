/*
 * Subclasses BaseEntry with only an empty constructor and no added behavior.
 */
namespace MineVik.MobileShared.Views
{
    public class ExtendedEntry : BaseEntry
    {
        public ExtendedEntry()
        {
        }
    }
}
