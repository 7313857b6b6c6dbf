/*
 * Shows a card with a single Documents row. Tapping the row opens DocumentsPage for the view
 * model's entity as a Person. The view model is passed in by the owning profile page, and the card
 * reads only its EntityID.
 */
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.DataModel.Core;

using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
    public class NonPatientOptionsCard : ContentView
    {
        BaseContentPage _page = null;
        NonPatientProfileViewModel _vm = null;

        public NonPatientOptionsCard(NonPatientProfileViewModel vm, BaseContentPage page)
        {
            _vm = vm;
            _page = page;

            SetupLayout();
        }

        void SetupLayout()
        {
            // This shared style keeps the label black and vertically centred, and lets it expand
            // so the icon is pushed to the right end of the row.
            var label_style = new Style(typeof(Label))
            {
                Setters = 
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 16 },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand }
                }
            };

            var label = new Label() { 
                Text = Strings.op_documents,
                Style = label_style 
            };

            var image = new Image() {
                Source = "profile_option.png",
                Opacity = 0.5,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20,
                HeightRequest = 20
            };

            var outer_layout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            outer_layout.Children.Add(label);
            outer_layout.Children.Add(image);
            // The lambda reads _vm.EntityID when the row is tapped, not when the card is built.
            outer_layout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => {
                BaseContentPage.NavigateToPage(this.Navigation, typeof(DocumentsPage), _vm.EntityID, enumEntityType.Person);
            })});

            var hlayout = new StackLayout() {
                Spacing = 10,
                Padding = new Thickness(15, 10, 15, Device.OnPlatform(10, 20, 0)),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill
            };
            hlayout.Children.Add(outer_layout);

            // CornerRadius 0 gives square corners, matching the header card on the profile page.
            var card = new Card() { CornerRadius = 0, Content = hlayout };

            Content = card;
        }
    }
}
