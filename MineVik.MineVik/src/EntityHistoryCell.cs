/*
 * Defines the list row for one history entry: a card with four stacked labels showing the history
 * type, the time, a description and the document text, each bound to a property of the row's item.
 * The type label wraps onto several lines, and the time is small and italic. Outer padding spaces
 * the cards so they read as separate entries without separator lines.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class EntityHistoryCell: ViewCell
    {
        public EntityHistoryCell()
        {
            // WordWrap lets a long history type name take more than one line; rows can grow
            // because the list uses uneven row heights.
            var type = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            type.SetBinding(Label.TextProperty, "HistoryTypeName");

            var time = new Label
            {
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic
            };
            time.SetBinding(Label.TextProperty, "Datetime");

            var description = new Label
            {
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
            description.SetBinding(Label.TextProperty, "Description");

            var document = new Label
            {
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            document.SetBinding(Label.TextProperty, "DocumentText");

            var dataLayout = new StackLayout
            {
                Padding = 15,
                Spacing = 5,
                Children = 
                { 
                    type,
                    time,
                    description,
                    document
                }
            };

            // The Card gives each entry its own framed block; the 15 inner padding keeps the text
            // off its edges.
            var card = new Card
            {
                Content = dataLayout
            };

            // The vertical padding of 7.5 above and below each card adds up to 15 between
            // neighbouring cards, matching the 15 at the sides.
            var layout = new StackLayout
            {
                Padding = new Thickness(15, 7.5f, 15, 7.5f),
                Children = { card }
            };            

            View = layout;
        }
    }    
}
