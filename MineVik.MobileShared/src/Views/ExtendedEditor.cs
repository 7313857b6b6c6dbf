/*
 * Subclasses the stock editor, adding nothing beyond an empty constructor.
 */
namespace MineVik.MobileShared.Views
{
    public class ExtendedEditor : Xamarin.Forms.Editor
    {
        public ExtendedEditor()
        {
        }
    }
}
