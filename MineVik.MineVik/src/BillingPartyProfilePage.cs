/*
 * Shows a billing party's profile. It builds a view model from an entity list and an index, makes
 * it the binding context, and then adds its own layout on top of the base profile layout. A header
 * card holds the mugshot, a relationship list, the contact buttons and the contact info, with four
 * swipe gestures attached. Below it, a scrollable body holds the balance summary and documents
 * cards. Pull requests from the view model are forwarded to the page's pull-down on the main
 * thread. Appearing and disappearing are forwarded to the view model and the contact info.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.DataModel;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.Data.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.MineVik.Interfaces;

namespace MineVik.MineVik
{
    public class BillingPartyProfilePage : BaseProfilePage
	{
        ContactInfo contact_info;
        BillingPartyProfileViewModel vm;

        public BillingPartyProfilePage(List<EntityListItem> list, int index)
		{
            Title = MineVik.Resources.Strings.title_billingparty_prof;
			vm = new BillingPartyProfileViewModel(list, index);
            // These handlers marshal to the main thread, so the pull-down UI calls run there
            // whichever thread raises the event.
            vm.AutoPullDown += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowPullDown();
                });
            };
            vm.AutoPullUp += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ClosePullDown();
                });
            };
			BindingContext = vm;
			// EntityID must be set before SetupLayout, because the balance summary card is
			// constructed with it.
			EntityID = vm.EntityID;	
            SetupLayout();
		}

        protected override void SetupLayout()
        {
            base.SetupLayout();

            // The mugshot accepts taps only when the EntityImages feature is enabled and the
            // device reports a camera.
            if(Program.FeatureSupported(enumAppFeature.EntityImages)
                && DependencyService.Get<IDeviceHelper>().HasCameraSupport())
            {
                vwProfileMugshot.IsEnabled = true;
                vwProfileMugshot.MugshotTapped += async (sender, e) =>
                {
                    // If the permission check returns false, the tap does nothing; otherwise the
                    // captured image goes to ImageCaptureCallback with the configured size and
                    // quality.
                    if (await App.Current.CheckCameraExternalStoragePermissions())
                    {
                        DependencyService.Get<ICamera>().TakePhotoAsync(ImageCaptureCallback,
                            Program.GetImageCaptureSizeSetting().Size,
                            Program.GetImageCaptureQualitySetting().Quality);
                    }
                };
            }

            vwProfileMugshot.Orientation = StackOrientation.Vertical;
            var list = new ListView
            {
                RowHeight = 30,
                HeightRequest = 100,
                WidthRequest = 150,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15, 0, 0),

            };
            // The list's source and cell template both come from the view model through properties
            // of the same names.
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ItemsSource");
            list.SetBinding(ItemsView<Cell>.ItemTemplateProperty, "ItemTemplate");
            list.ItemSelected += (sender, e) => {
                // Clearing SelectedItem below raises ItemSelected again with null, and this return
                // stops that second event from navigating.
                if (e.SelectedItem == null)
                    return; // has been set to null, do not 'process' tapped event
                IRelationship selected = (IRelationship)e.SelectedItem;
                list.SelectedItem = null;

                // FindIndex returns -1 when no entity in RelsEntityList has the selected
                // relationship's id.
                int index = vm.RelsEntityList.FindIndex((EntityListItem x) => { return x.ID == selected.EntityID; });
                ProfileNavigator.NavigateToEntity(Navigation, vm.RelsEntityList, index, selected.EntityType);
            };

            var hotlist_contacts_container = new StackLayout
            {
           
                Spacing = 5,
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = Device.OnPlatform(BaseProfilePage.ios_head_min,BaseProfilePage.droid_head_min,0),
                HeightRequest = Device.OnPlatform(BaseProfilePage.ios_head_min,BaseProfilePage.droid_head_min,0),
                Children = {
                    vwProfileMugshot,
                    list
                }
            };

            StackLayout head_container = new StackLayout
            {
                Children = {hotlist_contacts_container, _contact_buttons}
            };

            contact_info = new ContactInfo(vm);
            StackLayout main_head_container = new StackLayout
            {
                Children = {head_container, contact_info}
            };


            header_card = new Card
            {
                HasShadow = false,
                CornerRadius = 0,
                Content = main_head_container
            };
            header_card.GestureRecognizers.Add(_up_gesture);
            header_card.GestureRecognizers.Add(_down_gesture);
            header_card.GestureRecognizers.Add(_left_gesture);
            header_card.GestureRecognizers.Add(_right_gesture);

            var balsum_card = new BillingPartyBalanceSummaryCard(EntityID, this);
            // Hides the whole balance card whenever the view model's BalanceSummaryLicense is
            // false.
            balsum_card.SetBinding(IsVisibleProperty, "BalanceSummaryLicense");

            BillingPartyOptionsCard options_card = new BillingPartyOptionsCard(vm, this);

            StackLayout profile_body = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                Children = { balsum_card, options_card }
            };
            var body = new ScrollView
            {
                Content = profile_body,
            };

            // Children added later draw on top: body, then header, then indicator. For example,
            // with min 200 and slide_image_height 10, the body runs from y 200 to the bottom, the
            // header fills y 0 to 200, and the indicator covers y 189 to 199, inset by 1 on each
            // side.
            RelativeLayout layout = new RelativeLayout();
            layout.Children.Add(body,
                Constraint.Constant(0), Constraint.Constant(min),
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }), Constraint.RelativeToParent((RelativeLayout p) => { return p.Height - min; }));
            layout.Children.Add(header_card,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }), Constraint.Constant(min));
            layout.Children.Add(slide_indicator,
                Constraint.Constant(1), Constraint.Constant(min - slide_image_height - 1),
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width - 2; }), Constraint.Constant(slide_image_height));
            // The layout is wrapped in the base page's ActivityIndicator view, which becomes the
            // page content.
            ActivityIndicator.Content = layout;

            Content = ActivityIndicator;
        }

        protected override void OnAppearing()
		{
			base.OnAppearing ();
			vm.OnAppearing ();
            // contact_info exists here because the constructor calls SetupLayout before the page
            // can appear.
            contact_info.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();
			vm.OnDisappearing ();
            contact_info.OnDisappearing();
		}
	}
}
