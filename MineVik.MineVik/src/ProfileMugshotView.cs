/*
 * Builds a centered profile block: a 96-unit circular photo above a column holding name, birthday,
 * age and an ID line. Every value comes from a binding by property name, so the view holds no data
 * of its own. Tapping the photo raises MugshotTapped for the host to handle. The labels and image
 * are protected fields, so derived views can adjust them.
 */
using System;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ProfileMugshotView : StackLayout
    {
        /// <summary>
        /// These labels are protected so derived views can restyle or rebind them after SetupLayout
        /// fills them in during the constructor.
        /// </summary>
        protected Label _name;
        protected Label _birthday;
        protected Label _age;
        protected Label _id;

        protected CircleImage proImage;

        /// <summary>
        /// Raised with EventArgs.Empty when the photo is tapped; if nothing is subscribed, the tap
        /// does nothing.
        /// </summary>
        public event EventHandler<EventArgs> MugshotTapped;


        public ProfileMugshotView()
        {
            Spacing = 0;
            HorizontalOptions = LayoutOptions.Center;
            
            // SetupLayout runs inside this base constructor, so every protected field is already
            // set before a derived constructor body runs.
            SetupLayout();
        }

        void SetupLayout()
        {
            _name = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _name.SetBinding(Label.TextProperty, "Name");

            _birthday = new Label
            {
                FontSize = 10,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _birthday.SetBinding(Label.TextProperty, "Birthday");

            _age = new Label
            {
                FontSize = 10,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _age.SetBinding(Label.TextProperty, "Age");

            // The ID prefix is fixed resource text; only the value label beside it is bound.
            var lblId = new Label
            {
                Text = MineVik.Resources.Strings.lbl_id,
                FontSize = 12,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _id = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _id.SetBinding(Label.TextProperty, "Id");

            var idView = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { lblId, _id }
            };
            // ShowId hides the prefix and the value together, because both sit inside idView.
            idView.SetBinding(StackLayout.IsVisibleProperty, "ShowId");

            proImage = new CircleImage
            {
                Margin = new Thickness(0, 0, 0, 5),
                BorderColor = Color.FromHex(MineVik.Resources.Colors.prof_image_border_color),
                HeightRequest = 96,
                WidthRequest = 96,
                Aspect = Aspect.AspectFill,
                BorderThickness = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The picture comes entirely from the DefaultImageSource binding; nothing here loads
            // an image.
            proImage.SetBinding(Image.SourceProperty, "DefaultImageSource");

            // A TapGestureRecognizer with a Command turns a tap on the circle into MugshotTapped.
            // Taps on the text column raise nothing.
            proImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (MugshotTapped != null)
                    {
                        MugshotTapped(this, EventArgs.Empty);
                    }
                })
            });
            
            var detailsStackLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    _name,
                    _birthday,
                    _age,
                    idView
                }
            };

            // The photo is added before the details so it sits above them, because this
            // StackLayout keeps its default vertical orientation.
            Children.Add(proImage);
            Children.Add(detailsStackLayout);
        }
    }
}
