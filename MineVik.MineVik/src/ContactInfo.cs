/*
 * Builds a contact card whose email, address and website rows bind by path to the view's binding
 * context, and whose phone rows are rebuilt from the view model's AddNumbers event. The
 * constructor stacks an empty phone section first, then the email, address and website rows. Each
 * of those rows is hidden or shown by its own "Show…InDrawer" binding and starts an action when
 * tapped. The host must call OnAppearing and OnDisappearing in pairs, because they add and remove
 * the only subscription that fills the phone section.
 */
using System;
using System.Net;
using Xamarin.Forms;
using MineVik.DataModel.Core.Entities;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using System.Collections.Generic;
namespace MineVik.MineVik
{
    public class ContactInfo : ContentView
    {
        /// <summary>
        /// The phone section. It is replaced by a new layout on every AddNumbers event and is
        /// always kept as the first child of contact_info.
        /// </summary>
        StackLayout number_layout;

        StackLayout contact_info;
        /// <summary>
        /// Used for commands and the AddNumbers event only; it is never assigned as BindingContext
        /// here, so the text bindings resolve against whatever context this view inherits.
        /// </summary>
        ViewModels.BaseProfileViewModel vm;
        public ContactInfo(global::MineVik.MineVik.ViewModels.BaseProfileViewModel view_model)
        {
            vm = view_model;
            number_layout = new StackLayout
            {
                Spacing = 10
            };

            var email = new Label()
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            email.SetBinding(Label.TextProperty, "Email");

            var email_layout = new StackLayout()
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Image() { Source = "ic_mail.png", HeightRequest = 24, WidthRequest = 24 },
                    email
                }
            };
            email_layout.SetBinding(StackLayout.IsVisibleProperty, "ShowEmailInDrawer");
            // email.Text is read when the tap happens, so the command gets the currently bound
            // email, not the value at construction.
            email_layout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => vm.EmailCommand.Execute(email.Text)) });
            var address = new Label()
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap
            };
            address.SetBinding(Label.TextProperty, "Address");

            var address_layout = new StackLayout()
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Image() { Source = "ic_room.png", HeightRequest = 24, WidthRequest = 24 },
                    address
                }
            };
            address_layout.SetBinding(StackLayout.IsVisibleProperty, "ShowAddressInDrawer");
            address_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((parameter) =>
                {
                    // The address is URL-encoded before it goes into the platform's map URI; for
                    // example "1 Main St" becomes "1+Main+St". iOS gets a maps.apple.com query,
                    // Android gets a geo: URI with 0,0 coordinates, and a tap on any other
                    // platform does nothing.
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(address.Text))));
                    }
                    else if (Device.OS == TargetPlatform.Android)
                    {
                        Device.OpenUri(new Uri(string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(address.Text))));
                    }
                })
            });

            var website = new Label()
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            website.SetBinding(Label.TextProperty, "Website");

            var website_layout = new StackLayout()
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Image() { Source = "internet.png", HeightRequest = 24, WidthRequest = 24 },
                    website
                }
            };
            website_layout.SetBinding(StackLayout.IsVisibleProperty, "ShowWebsiteInDrawer");
            website_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // new Uri throws for null text or for a relative address with no scheme, such
                    // as a bare host name; the empty catch turns those taps into no-ops.
                    try
                    {
                        Device.OpenUri(new Uri(website.Text));
                    }
                    catch
                    {
                    }
                })
            });
            // number_layout must be child 0, because OnAddNumbers removes it and inserts its
            // replacement at index 0.
            contact_info = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(20, 0, 20, 0),
                Children = {
                    number_layout,
                    email_layout,
                    address_layout,
                    website_layout
                },
            };


            Content = contact_info;
        }



        /// <summary>
        /// The rebuild is marshalled to the main thread, so the layout changes happen there
        /// whichever thread raises the event. The old section is removed, a new empty one is
        /// inserted at the top, and one row is added per number. An empty list leaves an empty
        /// section.
        /// </summary>
        void OnAddNumbers(object sender, ContentEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Wrapped so that a failed removal still lets the rebuild continue.
                    contact_info.Children.Remove(number_layout);
                }
                catch { }
                number_layout = new StackLayout
                {
                    Spacing = 10
                };
                contact_info.Children.Insert(0, number_layout);
                // e.Content must be a List<IPhoneNumber>; any other type throws
                // InvalidCastException inside the main-thread callback.
                foreach (var number in ((List<IPhoneNumber>)e.Content))
                {
                    var number_info = new Label()
                    {
                        Text = number.Number,
                        TextColor = Color.Black,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // SMS visibility is fixed from vm.CanUseSMS when the row is built, while its
                    // opacity stays bound to TextOpacity.
                    var text = new Image() { Source = "ic_textsms.png", WidthRequest = 20, HeightRequest = 20, IsVisible = vm.CanUseSMS(number), HorizontalOptions = LayoutOptions.End };
                    text.SetBinding(VisualElement.OpacityProperty, "TextOpacity");
                    text.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => vm.TextNumber(number.Number)) });
                    var call_img = new Image() { Source = "ic_phone.png", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End };
                    call_img.SetBinding(VisualElement.OpacityProperty, "CallOpacity");
                    call_img.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => vm.CallCommand.Execute(number.Number)) });
                    var label_layout = new StackLayout()
                    {
                        HeightRequest = 25,
                        Spacing = 15,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new HighlightedInitialView()
                            {
                                // The badge shows the first character of Description, or nothing
                                // when Description is empty.
                                HighlightColor= Color.Gray,
                                TextColor = Color.White,
                                MinimumHeightRequest= 25,
                                HeightRequest = 25,
                                MinimumWidthRequest = 25,
                                WidthRequest= 25,
                                Text = string.IsNullOrEmpty(number.Description) ? string.Empty : number.Description[0].ToString()
                            },
                            number_info,
                            text,
                            call_img
                        }
                    };
                    // Tapping anywhere on the row places the same call as the phone icon.
                    label_layout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => vm.CallCommand.Execute(number.Number)) });
                    number_layout.Children.Add(label_layout);
                }
            });
        }

        public void OnAppearing()
        {
            // Calling this twice without OnDisappearing subscribes twice, and each event then
            // rebuilds the section twice.
            vm.AddNumbers += OnAddNumbers;
        }

        public void OnDisappearing()
        {
            vm.AddNumbers -= OnAddNumbers;
        }
    }
}
