/*
 * Lets outside code raise the cell's Tapped event through the protected OnTapped.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class TappableViewCell : ViewCell
    {
        public TappableViewCell() : base()
        {
        }

        public void TappedItem()
        {
            OnTapped();
        }
    }
}
