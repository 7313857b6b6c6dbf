/*
 * Builds a page where the user draws a signature and passes the drawing to
 * CaptureSignatureViewModel, which is also the page's binding context. The constructor sets that
 * view model before the layout is built, because the submit handler later casts BindingContext
 * back to it. Submit turns the pad's JPEG into a byte array and runs the view model's save
 * command, which pastes it onto a 600 by 250 white canvas and uploads it. Close and the back
 * button both leave by making a new HomePage the root of navigation. While the page is shown, the
 * HamburgerMenu.mdp gesture is switched off, and it is switched back on when the page disappears.
 */
using System;
using System.IO;
using System.Linq;
using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using Acr.XamForms.SignaturePad;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class CaptureSignaturePage : BaseContentPage
    {
        SignaturePadView sig_pad;

        public CaptureSignaturePage() : base()
        {
            Title = MineVik.Resources.Strings.title_cap_sig;
            var view_model = new CaptureSignatureViewModel();

            // The view model has to be the BindingContext before any handler runs, since
            // SubmitSignature casts BindingContext to CaptureSignatureViewModel.
            BindingContext = view_model;

            SetupToast();
            SetupLayout();
        }


        private void SetupLayout()
        {
            // Black strokes on a white background, so the exported JPEG blends with the white
            // canvas that SaveSignature pastes it onto.
            sig_pad = new SignaturePadView
            {
                HeightRequest = 170,
                BackgroundColor = Color.White,
                ClearTextColor = Color.Red,
                PromptText = "X",
                ClearText = MineVik.Resources.Strings.sign_clear,
                CaptionText = MineVik.Resources.Strings.sign_caption,
                PromptTextColor = Color.Black,
                SignatureLineColor = Color.Black,
                StrokeColor = Color.Black,
                StrokeWidth = 3f,
                HorizontalOptions = LayoutOptions.Fill
            };

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so this
            // button is 35 high with radius 5 on iOS and 40 high with radius 6 on Android.
            Button submit_btn = new Button
            {
                Text = MineVik.Resources.Strings.btn_submit,
                FontSize = 16,
                WidthRequest = 90,
                HeightRequest = Device.OnPlatform(35, 40, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            submit_btn.Clicked += SubmitSignature;

            Button close_btn = new Button
            {
                Text = MineVik.Resources.Strings.btn_close,
                FontSize = 16,
                WidthRequest = 80,
                HeightRequest = Device.OnPlatform(35, 40, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary)
            };
            close_btn.Clicked += ReturnHome;

            StackLayout button_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    submit_btn,
                    close_btn
                }
            };

            StackLayout sig_layout = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 10),
                Spacing = 10,
                Children =
                {
                    sig_pad,
                    button_layout
                }
            };

            // The signature layout is placed inside ActivityIndicator's Content, and
            // ActivityIndicator becomes the page content, so the page shows the layout through
            // that wrapper.
            ActivityIndicator.Content = sig_layout;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

            Content = ActivityIndicator;
        }

        void SubmitSignature(object sender, System.EventArgs e)
        {
            // GetImage yields a JPEG stream, and copying it into a MemoryStream collects the bytes
            // into the array that the Command<byte[]> expects.
            Stream stream = sig_pad.GetImage(ImageFormatType.Jpg);
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);

            ((CaptureSignatureViewModel)BindingContext).SaveSignatureCommand.Execute(memory.ToArray());
        }

        void ReturnHome(object sender, System.EventArgs e)
        {
            // Navigation changes run on the main thread. Only Android and iOS are handled, so on
            // any other platform this button does nothing.
            Device.BeginInvokeOnMainThread(()=>
            {
				if (Device.RuntimePlatform == "Android")
				{
					//normal back button transition is abrupt when going all the way back to root
					Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
					// Inserting HomePage before the current first page makes it the new root, so
					// popping to root lands on it with an animated transition.
					Navigation.PopToRootAsync(true);
				}
				else if (Device.RuntimePlatform == "iOS")
				{
					//on iOS, just set the root of the navigation stack to HomePage since the desired transition is the same as going back through all view
					App.NavigationPage = new NavigationPage(new HomePage());
					// The fresh NavigationPage is stored on App and shown through
					// HamburgerMenu.mdp.Detail, which replaces the stack that held this page.
					HamburgerMenu.mdp.Detail = App.NavigationPage;
				}
			});
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with OnDisappearing, which turns the gesture back on.
            HamburgerMenu.mdp.IsGestureEnabled = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            //placed on disappearing instead since for some reason navigating in the modal causes slide out menu to appear over modal contents on iOS
            HamburgerMenu.mdp.IsGestureEnabled = true;      
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press was handled, so the default single-page pop
        /// does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //normal back button transition on iOS is abrupt when going all the way back to root
            Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
            Navigation.PopToRootAsync(true);
            return true;
        }

    }
}
