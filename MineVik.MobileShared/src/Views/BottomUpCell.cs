using Xamarin.Forms;
namespace MineVik.MobileShared.Views
{
    /// <summary>
    /// A ViewCell to be used in a BottomUpListView.
    /// </summary>
    public class BottomUpCell : NoHighlightViewCell
    {
        /// <summary>
        /// Create a new <see cref="BottomUpCell"/>.
        /// </summary>
        public BottomUpCell()
        {
        }
    }
}
