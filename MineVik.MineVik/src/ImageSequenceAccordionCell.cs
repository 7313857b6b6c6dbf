/*
 * Row for a collapsible sequence: a SequenceAccordion header bound to Title sits above a hidden
 * Card that lists the row's ImageItems.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class ImageSequenceAccordionCell : ViewCell
    {
        public ImageSequenceAccordionCell()
        {
            var seq_btn = new SequenceAccordion {
            };

            seq_btn.SetBinding (SequenceAccordion.TitleProperty, "Title");

            var content = new SequenceAccordionContent {
            };

            content.SetBinding (SequenceAccordionContent.ItemsProperty, "ImageItems");

            var content_frame = new Card {
                Content = content,
                IsVisible = false
            };

            // The card starts hidden and is handed to the header through View, which is the only
            // link between the two here.
            seq_btn.View = content_frame;

            View = new StackLayout {
                Spacing = 0,
                Children = {
                    seq_btn,
                    content_frame
                }
            };
        }

        protected override void OnTapped()
        {
            base.OnTapped();

            // Makes the list re-measure the row after a tap, so a change in the card's visibility
            // changes the row height.
            ForceUpdateSize ();
        }
    }
}
