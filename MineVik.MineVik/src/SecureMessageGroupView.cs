/*
 * Shows one group row: a bold name label that takes the spare width and, beside it, a white
 * circular badge holding the unread count. Both labels bind by name to Name and UnreadCount on
 * whatever binding context the menu gives the view. The badge is visible only while UnreadCount is
 * a positive int. A tap anywhere on the row raises Selected with empty arguments.
 */
using System;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Row of the messaging side menu for one group (a SecureMessageGroup binding context): its
    /// name and, when there are unread messages, their count. A tap raises Selected.
    /// </summary>
    public class SecureMessageGroupView : ContentView
    {
        public event EventHandler<EventArgs> Selected;

        public SecureMessageGroupView()
        {
            var name = new Label { TextColor = Color.White, FontSize = 22, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            name.SetBinding(Label.TextProperty, "Name");
            var count = new Label { TextColor = Color.FromHex(MineVik.Resources.Colors.primary), FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            count.SetBinding(Label.TextProperty, "UnreadCount");
            // InputTransparent lets taps on the badge fall through to the row's own tap
            // recognizer, so the whole row stays one target.
            var badge = new ViewButton { ShapeType = ShapeType.Circle, Color = Color.White, StrokeWidth = 0, WidthRequest = 36, HeightRequest = 36, InputTransparent = true, View = count };
            badge.SetBinding(IsVisibleProperty, new Binding("UnreadCount", converter: new UnreadCountVisibleConverter()));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(25, 10, 15, 10),
                Children = { name, badge }
            };
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (Selected != null)
                        Selected(this, EventArgs.Empty);
                })
            });
        }

        /// <summary>
        /// Any value that is not an int, null included, counts as zero and hides the badge; for
        /// example 3 gives true and 0 gives false.
        /// </summary>
        class UnreadCountVisibleConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is int && (int)value > 0;
            }

            /// <summary>
            /// The binding is one-way, so visibility is never written back to the count.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
