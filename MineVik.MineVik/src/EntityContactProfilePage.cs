/*
 * Shows one contact's profile page, built from a list of entities and the position of the current
 * one. A fixed-height header card holds the mugshot, the contact buttons and a ContactInfo view,
 * and a notes card scrolls in the space under it. The view model's AutoPullDown and AutoPullUp
 * events open and close the header's pull-down on the main thread. On devices with a camera, and
 * when entity images are enabled, tapping the mugshot takes a photo after a permission check. On
 * tablets the hamburger menu's swipe gesture is turned off while the page is showing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.Interfaces;
using MineVik.MineVik.Resources;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Core;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
    public class EntityContactProfilePage : BaseProfilePage
    {
        private ContactInfo contact_info;
        private EntityContactProfileViewModel _vm;

        public EntityContactProfilePage(List<EntityListItem> list, int index)
        {
            Title = Strings.title_contacts;
            _vm = new EntityContactProfileViewModel(list, index);
            // The view model may raise these events off the UI thread, so the pull-down calls are
            // sent to the main thread with BeginInvokeOnMainThread.
            _vm.AutoPullDown += (sender, e) => { Device.BeginInvokeOnMainThread(() => { this.ShowPullDown(); }); };
            _vm.AutoPullUp += (sender, e) => { Device.BeginInvokeOnMainThread(() => { this.ClosePullDown(); }); };
            BindingContext = _vm;

            // EntityID is set before SetupLayout because the notes card is built with it.
            EntityID = _vm.EntityID;

            SetupLayout();
        }

        protected override void SetupLayout()
        {
            // The base setup runs first; this override then arranges the inherited
            // vwProfileMugshot, _contact_buttons, the four gesture recognizers and
            // slide_indicator.
            base.SetupLayout();

            // The mugshot becomes tappable only if the app supports entity images and the device
            // reports a camera; otherwise no tap handler is attached.
            if (Program.FeatureSupported(enumAppFeature.EntityImages) && DependencyService.Get<IDeviceHelper>(DependencyFetchTarget.GlobalInstance).HasCameraSupport())
            {
                vwProfileMugshot.IsEnabled = true;
                vwProfileMugshot.MugshotTapped += async (sender, e) =>
                {
                    if (await App.Current.CheckCameraExternalStoragePermissions())
                    {
                        // TakePhotoAsync is not awaited; the photo arrives later through
                        // ImageCaptureCallback, using the size and quality from the capture
                        // settings.
                        DependencyService.Get<ICamera>(DependencyFetchTarget.GlobalInstance).TakePhotoAsync(ImageCaptureCallback, Program.GetImageCaptureSizeSetting().Size, Program.GetImageCaptureQualitySetting().Quality);
                    }
                };
            }

            vwProfileMugshot.Padding = 0d;

            // Device.OnPlatform picks the iOS, Android or other-platform value, so the header has
            // a minimum height on iOS and Android and 0 elsewhere.
            var top_stack = new StackLayout
            {
                HeightRequest = Device.OnPlatform(ios_head_min, droid_head_min, 0),
                Padding = new Thickness(10, 10, 10, 0),
                Spacing = 10,
                MinimumHeightRequest = Device.OnPlatform(ios_head_min, droid_head_min, 0),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    vwProfileMugshot
                }
            };

            var buttons_mugshot_stack = new StackLayout
            {
                Children = 
                {
                    top_stack,
                    _contact_buttons
                }
            };

            contact_info = new ContactInfo(_vm);

            var header_stack = new StackLayout
            {
                Children = 
                {
                    buttons_mugshot_stack,
                    contact_info
                }
            };

            header_card = new Card
            {
                HasShadow = false,
                CornerRadius = 0,
                Content = header_stack
            };
            // The header card carries the up, down, left and right gestures, so swipes work only
            // over the header.
            header_card.GestureRecognizers.Add(_up_gesture);
            header_card.GestureRecognizers.Add(_down_gesture);
            header_card.GestureRecognizers.Add(_left_gesture);
            header_card.GestureRecognizers.Add(_right_gesture);

            var notes = new ContactNotesCard(EntityID, this);
            // The notes card is shown only while the view model's HasNotes is true.
            notes.SetBinding(VisualElement.IsVisibleProperty, "HasNotes");

            var notes_stack = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Spacing = 5,
                Children = 
                { 
                    notes
                }
            };

            var notes_scroll = new StackLayout
            {
                Children =
                {
                    new ScrollView
                    { 
                        Content = notes_stack
                    }
                }
            };

            var _layout = new RelativeLayout();

            // The notes start at y = min and take the rest of the parent's height, so they sit
            // just under the header.
            _layout.Children.Add(notes_scroll,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(min),
                widthConstraint: Constraint.RelativeToParent((p) => { return p.Width; }),
                heightConstraint: Constraint.RelativeToParent((p) => { return p.Height - min; })
            );

            // The header is added after the notes, so it is drawn on top of them and keeps its
            // fixed height of min.
            _layout.Children.Add(header_card,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((p) => { return p.Width; }),
                heightConstraint: Constraint.Constant(min)
            );

            // The slide indicator sits on the header's bottom edge, inset 1 at each side; for
            // example, with min 200 and slide_image_height 20 it starts at y = 179.
            _layout.Children.Add(slide_indicator,
                xConstraint: Constraint.Constant(1),
                yConstraint: Constraint.Constant(min - slide_image_height - 1),
                widthConstraint: Constraint.RelativeToParent((p) => { return p.Width - 2; }),
                heightConstraint: Constraint.Constant(slide_image_height)
            );

            ActivityIndicator.Content = _layout;
            Content = ActivityIndicator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            contact_info.OnAppearing();
            // On tablets the menu's swipe is turned off so horizontal swipes reach this page's
            // gestures; OnDisappearing turns it back on.
            if (Device.Idiom == TargetIdiom.Tablet) { HamburgerMenu.mdp.IsGestureEnabled = false; }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            contact_info.OnDisappearing();
            if (Device.Idiom == TargetIdiom.Tablet) { HamburgerMenu.mdp.IsGestureEnabled = true; }
        }
    }
}
