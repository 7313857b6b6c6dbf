/*
 * Shows the profile of a non-patient entity taken from a list at a given index. Its header holds a
 * mugshot, a relationship list, contact buttons and contact details. The header sits in a
 * RelativeLayout above a scrollable options card. The view model's pull-down events are run on the
 * main thread, and the page's appear and disappear calls are forwarded to both the view model and
 * the contact view.
 */
using System;

using Xamarin.Forms;

using MineVik.Data;
using MineVik.DataModel;
using MineVik.DataModel.Core.Entities;

using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class NonPatientProfilePage : BaseProfilePage
    {
        ContactInfo contact_info = null;
        NonPatientProfileViewModel _vm = null;

        public NonPatientProfilePage(System.Collections.Generic.List<DataModel.EntityListItem> list, int index)
        {
            Title = Strings.title_nonpatient_prof;

            // Create the ViewModel and register for its events
            _vm = new NonPatientProfileViewModel(list, index);
            // Both handlers are marshalled to the main thread because opening and closing the
            // pull-down change the UI.
            _vm.AutoPullDown += (object sender, EventArgs e) => { Device.BeginInvokeOnMainThread(() => { base.ShowPullDown(); }); };
            _vm.AutoPullUp += (object sender, EventArgs e) => { Device.BeginInvokeOnMainThread(() => { base.ClosePullDown(); }); };

            EntityID = _vm.EntityID;
            // The context is set before SetupLayout so bindings such as ItemsSource resolve
            // against this view model.
            BindingContext = _vm;

            SetupLayout();
        }

        protected override void SetupLayout()
        {
            // The base setup runs first; the code below then configures base members such as
            // vwProfileMugshot, _contact_buttons and the gesture recognizers.
            base.SetupLayout();

            // The mugshot is enabled for taking photos only when the EntityImages feature is on
            // and the device has a camera.
            if (Program.FeatureSupported(enumAppFeature.EntityImages) &&
                DependencyService.Get<IDeviceHelper>().HasCameraSupport())
            {
                vwProfileMugshot.IsEnabled = true;
                vwProfileMugshot.MugshotTapped += async (object sender, EventArgs e) =>
                {
                    // The photo is taken only if the permission check succeeds. TakePhotoAsync is
                    // not awaited; its result arrives through ImageCaptureCallback, using the
                    // configured capture size and quality.
                    if (await App.Current.CheckCameraExternalStoragePermissions())
                    {
                        DependencyService.Get<ICamera>().TakePhotoAsync(ImageCaptureCallback, Program.GetImageCaptureSizeSetting().Size, Program.GetImageCaptureQualitySetting().Quality);
                    }
                };
            }

            vwProfileMugshot.Orientation = StackOrientation.Vertical;

            var list = new ListView()
            {
                RowHeight = 30,
                HeightRequest = 100,
                WidthRequest = 150,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15, 0, 0),
                ItemTemplate = new DataTemplate(typeof(EntityDetailSmallCell))
            };

            // The list shows the view model's ItemsSource rows, each treated as an IRelationship
            // when selected.
            list.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
            list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Handle new ItemSelected
                if (e.SelectedItem == null) return;

                IRelationship selected = (IRelationship)e.SelectedItem;

                // Force deselect
                list.SelectedItem = null;

                // Find the index of the selected entity and open it up
                int index = _vm.RelsEntityList.FindIndex(x => x.ID == selected.EntityID);

                ProfileNavigator.NavigateToEntity(Navigation, _vm.RelsEntityList, index, selected.EntityType);
            };
            var list_layout = new StackLayout()
            {
                Spacing = 5,
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = Device.OnPlatform(ios_head_min, droid_head_min, 0),
                HeightRequest = Device.OnPlatform(ios_head_min, droid_head_min, 0),
                Children = { vwProfileMugshot, list }
            };

            var top = new StackLayout()
            {
                Children = { list_layout, _contact_buttons }
            };

            contact_info = new ContactInfo(_vm);
            var bottom = new StackLayout()
            {
                Children = { top, contact_info }
            };

            // The header card carries all four swipe recognizers, so swipes on it reach the base
            // page's gesture handling.
            header_card = new Card() { HasShadow = false, CornerRadius = 0, Content = bottom };
            header_card.GestureRecognizers.Add(_up_gesture);
            header_card.GestureRecognizers.Add(_down_gesture);
            header_card.GestureRecognizers.Add(_left_gesture);
            header_card.GestureRecognizers.Add(_right_gesture);

			var nonPatient = new NonPatientOptionsCard(_vm, this);
			var nonPatient_layout = new StackLayout()
			{
				Spacing = 5,
				Padding = new Thickness(10, 10, 10, 10),
				Orientation = StackOrientation.Vertical,
				Children = { nonPatient }
			};

			var stack = new StackLayout()
			{
				Children = { new ScrollView
					{
						Content = nonPatient_layout
					
					}
				}
			};

            var stack_layout = new RelativeLayout();
            // The options stack fills the area below the header: for example, with min = 200 and a
            // parent 800 high, it starts at y = 200 and is 600 tall.
            stack_layout.Children.Add(stack, 
                Constraint.Constant(0),
                Constraint.Constant(min), 
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }), 
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Height - min; }));

            stack_layout.Children.Add(header_card,
                Constraint.Constant(0),
                Constraint.Constant(0), 
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }),
                Constraint.Constant(min));

            // The slide indicator sits in the bottom slide_image_height of the header, inset 1
            // unit from each side and 1 unit above the header's lower edge.
            stack_layout.Children.Add(slide_indicator, 
                Constraint.Constant(1),
                Constraint.Constant(min - slide_image_height - 1),
                Constraint.RelativeToParent((RelativeLayout p) => { return p.Width - 2; }),
                Constraint.Constant(slide_image_height));

            // The whole layout is placed inside ActivityIndicator, and that wrapper becomes the
            // page content.
            ActivityIndicator.Content = stack_layout;
            Content = ActivityIndicator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
            // contact_info is created in SetupLayout, which the constructor runs, so it is set by
            // the time the page appears.
            contact_info.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _vm.OnDisappearing();
            contact_info.OnDisappearing();
        }
    }
}
