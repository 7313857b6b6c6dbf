/*
 * Builds a card-style list cell for a GPS appointment item, with every displayed value and most
 * visibility flags bound by property name to the cell's BindingContext. The visual tree nests as a
 * card, then a horizontal row with two colour strips around a vertical main stack. That main stack
 * holds the header row, the collapsible notes section and the timing detail row. Beyond layout,
 * user input is not handled locally: the expander toggles the notes section and resizes the cell,
 * and the expander, long press and Android short press each publish a MessagingCenter message
 * carrying the bound item.
 */
using System;

using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using NControl.Controls;
using MineVik.MineVik.Models;
using MineVik.MineVik.Views;
using MineVik.MobileShared.Effects;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    /// <summary>
    /// Everything is built once in the constructor; if the list reuses the cell for another item,
    /// only the BindingContext changes and the bindings refresh the content.
    /// </summary>
    public class PatientGpsCell : ViewCell
    {        
        /// <summary>
        /// Root view of the cell, assigned near the end of the constructor and also set as View.
        /// </summary>
        Card card;
        /// <summary>
        /// Held as a field so the expander's click handler, which runs after construction, can flip
        /// this section's visibility.
        /// </summary>
        StackLayout extra_layout;

        public PatientGpsCell()
        {
            // The left strip shows the appointment-type colour and the right strip the specialty
            // colour; both sit outside the main stack (see containerStack).
            BoxView strip1 = new BoxView()
            {
                WidthRequest = 10
            };
            strip1.SetBinding(BoxView.ColorProperty, "ApptTypeColor");

            BoxView strip2 = new BoxView()
            {
                WidthRequest = 10
            };
            strip2.SetBinding(BoxView.ColorProperty, "SpecialtyColor");

            CircleImage imgProf = new CircleImage()
            {
                Margin = new Thickness(0, 0, 5, 0),
                WidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex(Resources.Colors.prof_image_border_color),
                BorderThickness = 1
            };
            // The converter receives a fallback image name alongside the bound ThumbImage value;
            // how it chooses between them is decided inside the converter.
            imgProf.SetBinding(Image.SourceProperty, new Binding("ThumbImage", converter: new ByteToImageFieldConverter("profile_default.png")));
            imgProf.SetBinding(CircleImage.IsVisibleProperty, "ProfileImageVisible");

            Label lblName = new Label()
            {
                TextColor = Color.Black,
            };
            lblName.SetBinding(Label.FormattedTextProperty, "PatientNameFormatted");

            Label lblInfo = new Label()
            {
                TextColor = Color.Black,
            };
            lblInfo.SetBinding(Label.FormattedTextProperty, "InfoFormatted");

            Label lblProvider = new Label()
            {
                TextColor = Color.DimGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
            };
            lblProvider.SetBinding(Label.TextProperty, "ProviderName");
            lblProvider.SetBinding(Label.IsVisibleProperty, "ProviderVisible");

            // Loaded as an embedded resource whose name is the loader type's namespace plus
            // ".more_vert.svg", so moving that loader class to another namespace breaks the
            // lookup.
            SvgImage img = new SvgImage()
            {
                SvgAssemblyType = typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader),
                SvgResource = typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".more_vert.svg",
                WidthRequest = Size.DeviceDimensionSize(30),
                MinimumWidthRequest = Size.DeviceDimensionSize(30),
                HeightRequest = Size.DeviceDimensionSize(30),
                MinimumHeightRequest = Size.DeviceDimensionSize(30),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // A transparent circular button wraps the SVG icon; when ExpandVisible is false it is
            // hidden, removing this cell's only tap control for the notes section.
            ViewButton btnExpander = new ViewButton()
            {
                Padding = 0,
                ShapeType = ShapeType.Circle,
                Color = Color.Transparent,
                StrokeWidth = 0,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 35,
                MinimumWidthRequest = 35,
                HeightRequest = 35,
                MinimumHeightRequest = 35,
                View = img
            };
            btnExpander.SetBinding(VisualElement.IsVisibleProperty, "ExpandVisible");
            btnExpander.Clicked += delegate 
            {
                // Sent before the toggle, and MessagingCenter delivers synchronously, so a
                // subscriber reading the item's ShowExtraVisible here sees the pre-click value.
                // Subscribers must use sender type string and argument type Object, because those
                // are the generic arguments used here, unlike the press messages.
                MessagingCenter.Send<string, Object>(string.Empty, "GpsCellExpand", BindingContext);
                // Because IsVisible is bound two-way to ShowExtraVisible, this flip is also pushed
                // back to the item if that property is settable, so the expanded state follows the
                // item rather than the cell.
                this.extra_layout.IsVisible = !this.extra_layout.IsVisible;
                // Lets a list with uneven rows re-measure this row; without it the row keeps its
                // old height after the notes section appears or disappears.
                ForceUpdateSize();
            };

            // Each timing block is a dimmed caption (opacity 0.3) above a bound value, and each
            // block has its own visibility flag, so any subset of Sign-In, Wait, Early/Late and In
            // Status can appear.
            Label lblSignInL = new Label() { Text = "Sign-In", FontSize = 14, Opacity = 0.3, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            Label lblSignInV = new Label() { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand };
            lblSignInV.SetBinding(Label.TextProperty, "SignIn");
            StackLayout stlSignIn = new StackLayout() {
                           Children =
                            {
                                lblSignInL,
                                lblSignInV,
                            },
            };
            stlSignIn.SetBinding(VisualElement.IsVisibleProperty, "SignInTimeVisible");

            Label lblWaitL = new Label() { Text = "Wait", FontSize = 14, Opacity = 0.3, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            Label lblWaitV = new Label() { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            lblWaitV.SetBinding(Label.TextProperty, "Wait");
            StackLayout stlWait = new StackLayout() { 
                                                    Children =
                                                    {
                                                        lblWaitL,
                                                        lblWaitV,
                                                    },
            };
            stlWait.SetBinding(VisualElement.IsVisibleProperty, "WaitVisible");

            Label lblEarlyLateL = new Label() { Text = "Early/Late", FontSize = 14, Opacity = 0.3, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            // The Early/Late value is the only timing value whose colour comes from the item, via
            // EarlyLateColor; the other values are fixed black.
            Label lblEarlyLateV = new Label() { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            lblEarlyLateV.SetBinding(Label.TextProperty, "EarlyLate");
            lblEarlyLateV.SetBinding(Label.TextColorProperty, "EarlyLateColor");
            StackLayout stlEarlyLate = new StackLayout() { 
                                                      Children =
                                                        {
                                                            lblEarlyLateL,
                                                            lblEarlyLateV,
                                                        },
                                            };
            stlEarlyLate.SetBinding(VisualElement.IsVisibleProperty, "EarlyLateVisible");

            Label lblInStatusL = new Label() { Text = "In Status", FontSize = 14, Opacity = 0.3, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            Label lblInStatusV = new Label() { FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand };
            lblInStatusV.SetBinding(Label.TextProperty, "InStatus");
            StackLayout stlInStatus = new StackLayout() { 
                                                  Children =
                                                        {
                                                            lblInStatusL,
                                                            lblInStatusV,
                                                        },
            };
            stlInStatus.SetBinding(VisualElement.IsVisibleProperty, "InStatusTimeVisible"); 

            // Horizontal and centred with 15 spacing, so all visible blocks share a single line.
            StackLayout stack = new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                        {
                            stlSignIn,
                            stlWait,
                            stlEarlyLate,
                            stlInStatus,
                        },
            };

            // The tint is black at 5% alpha, a faint grey band that sets the timing row apart from
            // the header.
            ContentView contentView = new ContentView()
            {
                Margin = 0,
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = stack,

                BackgroundColor = Color.Black.MultiplyAlpha(0.05)
            };
            // ShowDetailedInfo hides the whole timing row regardless of the individual block
            // flags.
            contentView.SetBinding(ContentView.IsVisibleProperty, "ShowDetailedInfo");

            StackLayout stlInfo = new StackLayout() {
                        Margin = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                                lblName,
                                lblInfo,
                                lblProvider
                        }
            };

            StackLayout cellStack = new StackLayout()
            {
                Margin = 0,
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                        imgProf,
                        stlInfo,
                        btnExpander
                }
            };
            // GpsColor tints only the header row (photo, text, expander), not the strips, notes or
            // timing row.
            cellStack.SetBinding(StackLayout.BackgroundColorProperty, "GpsColor");

            // Each note title shares its visibility flag with its text label, so a title never
            // shows without its note.
            Label lblExtraTitle1 = new Label() { Text = "Appt Notes", FontSize = 14, TextColor = Color.DimGray, FontAttributes = FontAttributes.Bold };
            lblExtraTitle1.SetBinding(Label.IsVisibleProperty, "ApptNotesVisible");
            Label lblExtraInfo1 = new Label() { FontSize = 16, TextColor = Color.Black, Margin = new Thickness(0, 0, 0, 10), FontAttributes = FontAttributes.Bold};
            lblExtraInfo1.SetBinding(Label.TextProperty, "ApptNotes");
            lblExtraInfo1.SetBinding(Label.IsVisibleProperty, "ApptNotesVisible");

            Label lblExtraTitle2 = new Label() { Text = "GPS Notes", FontSize = 14, TextColor = Color.DimGray, FontAttributes = FontAttributes.Bold };
            lblExtraTitle2.SetBinding(Label.IsVisibleProperty, "GpsNotesVisible");
            Label lblExtraInfo2 = new Label() { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            lblExtraInfo2.SetBinding(Label.TextProperty, "GpsNotes");
            lblExtraInfo2.SetBinding(Label.IsVisibleProperty, "GpsNotesVisible");
            this.extra_layout = new StackLayout() {
                                                       Margin = new Thickness(10, 0, 10, 10),
                                                       Children = { lblExtraTitle1, lblExtraInfo1, lblExtraTitle2, lblExtraInfo2 }
            };
            // Two-way mode lets the click handler's local toggle write back into ShowExtraVisible,
            // and lets the item open or close the section by changing that property.
            extra_layout.SetBinding(StackLayout.IsVisibleProperty, "ShowExtraVisible", mode:BindingMode.TwoWay);
            // Children are stacked top to bottom as header, notes, then timing row; zero spacing
            // keeps them flush.
            StackLayout mainStack = new StackLayout()
            {
                Margin=0,
                Padding=0,
                Spacing=0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children=
                { 
                   cellStack,
                   extra_layout,
                   contentView
                }
            };

            // The main stack has FillAndExpand, so it takes the width left after the two 10-wide
            // strips.
            StackLayout containerStack = new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation=StackOrientation.Horizontal,
                Children = { strip1, mainStack, strip2 }
            };

            card = new Card()
            {
                Margin=5,
                CornerRadius = 10,
                BackgroundColor = Color.White,
                Content = containerStack
            };

            View = card;
            // Both the long press and the short press read BindingContext at press time, not at
            // construction, so they act on whichever item the cell currently shows.
            View.Effects.Add(new LongPressedEffect());
            LongPressedEffect.SetCommand(View, new Xamarin.Forms.Command(() =>
            {
                // Direct cast: the cell must be bound to a GpsAppointmentItem, or the press throws
                // InvalidCastException; a null context reaches subscribers as null.
                var appointment = (GpsAppointmentItem)BindingContext;
                MessagingCenter.Send<string, GpsAppointmentItem>(string.Empty, "GpsLongPress", appointment);
            }));

            // Short-press handling is added only on Android; on other platforms this cell never
            // sends "GpsShortPress".
            if(Device.RuntimePlatform =="Android")
            {
                View.Effects.Add(new ShortPressedEffect());
                ShortPressedEffect.SetCommand(View, new Xamarin.Forms.Command(async () =>
                {
                    // Same cast and message shape as the long press, under the name
                    // "GpsShortPress".
                    var appointment = (GpsAppointmentItem)BindingContext;
                    MessagingCenter.Send<string, GpsAppointmentItem>(string.Empty, "GpsShortPress", appointment);
                }));
            }
        }
    }
}
