/*
 * Lets the user pick an entity type, then a specific entity, and then opens a secure message chat
 * with that entity. The constructor binds the shared SecureMessageViewModel, and SetupLayout wires
 * three controls: a type dropdown, a search bar and a forward arrow. Focusing the search bar
 * pushes a search page for the chosen type. A pick there stores entity_id, passes the result to
 * the view model and lights the arrow. The arrow turns the type into a short tag, hands id, tag
 * and name to the view model, shows a chat page built on the same view model and closes this
 * modal.
 */
namespace MineVik.MineVik
{
    using System;

    using Xamarin.Forms;

    using global::MineVik.MineVik.ViewModels;
    using global::MineVik.MobileShared.Views;
    using global::MineVik.MobileShared.Models;
    using global::MineVik.DataModel.Settings;
    using global::MineVik.MineVik.Resources;
    using global::MineVik.MineVik.Views.Popups;

    public class SecureMessageEntitySearchPage : BaseContentPage
    {
        /// <summary>
        /// Shared by the handlers below: the search-page handlers set it, a change to a different
        /// type resets it, and the arrow handler reads it. Guid.Empty stands for "nothing picked".
        /// </summary>
        private Guid entity_id = Guid.Empty;
        /// <summary>
        /// The same instance is later passed to SecureMessageChatPage, so the type, name and
        /// selection set here carry over into the chat.
        /// </summary>
        private SecureMessageViewModel vm;

        /// <summary>
        /// Kept as a field because the dropdown and search-bar handlers change its opacity to show
        /// whether a pick exists.
        /// </summary>
        private ViewButton next_btn;

        public SecureMessageEntitySearchPage(SecureMessageViewModel view_model)
        {
            // for nav bar
            Title = string.Empty;
            vm = view_model;

            BindingContext = vm;
            // The page's own bar is drawn in SetupLayout, so the standard bar is hidden and the
            // Title stays empty.
            HideNavBar = true;
            SetupLayout();
        }

        private void SetupLayout()
        {
            // A 55-wide strip in the primary colour at the left edge, under the close control,
            // which sits in the same rectangle.
            var status_bar = new BoxView()
            {
                Color = Color.FromHex(Colors.primary),
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var x_icon = new CrossIcon()
            {
                IconColor = Color.White,
                LineHeight = 28,
                LineWidth = 3,
                Margin = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var x_container = new ContentView
            {
                Content = x_icon,
                HeightRequest = 55,
                WidthRequest = 55,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The tap goes on the 55x55 container rather than on the small icon, which gives a
            // larger touch target. Closing here leaves the view model's selection untouched.
            x_container.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        Navigation.PopModalAsync();
                    })
                });

            var title_lbl = new Label
            {
                Text = "Search Entities",
                Margin = new Thickness(60, 0, 0, 0),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the circle is 40 on iOS and 50 on Android. It starts at .3 opacity to look inactive.
            // The arrow is turned 180 degrees so that it points the other way.
            next_btn = new ViewButton
            {
                ShapeType = ShapeType.Circle,
                BackgroundColor = Color.FromHex(Colors.primary),
                StrokeWidth = 0,
                Opacity = .3,
                WidthRequest = Device.OnPlatform(40, 50, 0),
                MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
                HeightRequest = Device.OnPlatform(40, 50, 0),
                MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                View = new ArrowIcon
                {
                    IconColor = Color.White,
                    Rotation = 180,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            // The arrow is never disabled, only dimmed; a tap with nothing chosen is ignored
            // while entity_id is Guid.Empty.
            next_btn.Clicked += (sender, e) =>
            {
                if (entity_id == Guid.Empty)
                {
                    return;
                }
                // The handler swaps the menu's detail page and pops the modal, so that work is
                // queued onto the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The type label is upper-cased before it is compared, so case does not
                    // matter. For example, "Billing Party" becomes "BILLING PARTY" and maps to
                    // "BILL". Any other type leaves the tag empty.
                    var creator_type_tag = string.Empty;
                    if (vm.EntityType.ToUpper() == "PATIENT")
                    {
                        creator_type_tag = "PAT";
                    }
                    else if (vm.EntityType.ToUpper() == "BILLING PARTY")
                    {
                        creator_type_tag = "BILL";
                    }
                    else if (vm.EntityType.ToUpper() == "DOCTOR")
                    {
                        creator_type_tag = "DOC";
                    }
                    else if (vm.EntityType.ToUpper() == "EMPLOYEE")
                    {
                        creator_type_tag = "EMP";
                    }

                    vm.SelectedGroupEntity(entity_id, creator_type_tag, vm.EntityName);

                    // Replaces the menu's detail with a new navigation stack rooted at the chat
                    // page and closes the menu. This modal is then popped so the chat page shows.
                    // The pop is not awaited.
                    App.NavigationPage = new NavigationPage(new SecureMessageChatPage(vm));
                    HamburgerMenu.mdp.Detail = App.NavigationPage;
                    HamburgerMenu.mdp.IsPresented = false;
                    Navigation.PopModalAsync();
                });
            };

            // Each child is placed by an AbsoluteLayout rectangle. With PositionProportional and
            // HeightProportional, (0,0,55,1) means the left edge, 55 units wide and full height.
            // (1,0,55,1) puts next_btn against the right edge. The title uses All, so it fills the
            // bar, and its 60 left margin clears the cross.
            var nav_bar = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            nav_bar.Children.Add(status_bar,
                    new Rectangle(0, 0, 55, 1),
                    AbsoluteLayoutFlags.PositionProportional |
                    AbsoluteLayoutFlags.HeightProportional);
            nav_bar.Children.Add(title_lbl,
                    new Rectangle(0, 0, 1, 1),
                    AbsoluteLayoutFlags.All);
            nav_bar.Children.Add(next_btn,
                    new Rectangle(1, 0, 55, 1),
                    AbsoluteLayoutFlags.PositionProportional |
                    AbsoluteLayoutFlags.HeightProportional);
            // Added last so it draws above the title label, which spans the whole bar and would
            // otherwise cover the close tap area.
            nav_bar.Children.Add(x_container,
                    new Rectangle(0, 0, 55, 1),
                    AbsoluteLayoutFlags.PositionProportional |
                    AbsoluteLayoutFlags.HeightProportional);

            var entity_type = new DropDownButton
            {
                HeightRequest = 35,
                MinimumHeightRequest = 35,
                FontSize = 16,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 4,
                Margin = new Thickness(10, 10, 10, 0),
                BackgroundColor = Color.FromHex(Colors.primary)
            };
            // Shows the view model's EntityType. The Focused handler below compares this text with
            // the Strings titles, so the values must match those resources exactly.
            entity_type.SetBinding(DropDownButton.TextProperty, "EntityType");
            entity_type.Clicked += (sender, e) =>
            {
                // The popup lists vm.EntityTypeItemSource. The chosen SelectableItem's Title is
                // compared with the current EntityType before the view model is updated.
                var popup = new ChooseEntityTypePopup(vm.EntityTypeItemSource);
                popup.ItemSelected += (s, args) =>
                {
                    var item = (SelectableItem)args.Content;
                    // Changing the type invalidates any earlier selection, so the arrow is dimmed
                    // again; reselecting the same type keeps it lit. entity_id is cleared along
                    // with it.
                    if (vm.EntityType != item.Title)
                    {
                        entity_id = Guid.Empty;
                        next_btn.Opacity = .3;
                    }
                    vm.SelectSearchEntityType(item);
                    PopupLayout.DismissLayout();
                };

                // The popup follows PopupLayout's size changes so it can lay itself out again
                // while it is shown.
                PopupLayout.SizeChanged += popup.PageSizeChanged;
                PopupLayout.ShowPopup(popup);
            };

            var entity_search = new BorderedSearchBar
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                Placeholder = Strings.ph_search,
                GlassType = GlassType.Light,
                Margin = new Thickness(10, 0, 10, 10)
            };
            // Two-way display of EntityName. Clearing it empties the name and dims the arrow.
            entity_search.SetBinding(BaseSearchBar.TextProperty, "EntityName");
            entity_search.Cleared += (sender, e) =>
            {
                vm.EntityName = string.Empty;
                entity_search.Unfocus();
                next_btn.Opacity = .3;
            };
            // Focus opens a search page instead of letting the user type. The page depends on
            // which localized title the dropdown shows, and text matching no branch does nothing.
            // Each focus builds a new view model and page.
            entity_search.Focused += async (s, e) =>
            {
                if (entity_type.Text == Strings.title_patient_prof)
                {
                    var vmSearch = new PatientSearchViewModel();

                    var searchPage = await BaseContentPage.BuildPage<SearchSharePatientsPage>(vmSearch);

                    vmSearch.ItemSelected += async (s2, e2) =>
                    {
                        // Guid.Parse throws if EntityID is not a GUID string. The view model
                        // receives the whole RecentEntity, which lets its EntityName binding
                        // refill the search bar.
                        var results = (RecentEntity)e2.Content;
                        entity_id = Guid.Parse(results.EntityID);
                        vm.SelectSearchEntity(results);
                        next_btn.Opacity = 1;
                        // Pops the search page from its own navigation stack, which returns the
                        // user to this screen with the arrow lit.
                        await searchPage.Navigation.PopAsync();
                    };

                    await Navigation.PushAsyncSingle(searchPage);
                }
                else if (entity_type.Text == Strings.title_billingparty_prof)
                {
                    var vmSearch = new BillingPartySearchViewModel();

                    var searchPage = await BaseContentPage.BuildPage<SearchShareBillingPartiesPage>(vmSearch);

                    vmSearch.ItemSelected += async (s2, e2) =>
                    {
                        // Same handling as the patient branch: store the id, pass the result on,
                        // light the arrow, close the search page.
                        var results = (RecentEntity)e2.Content;
                        entity_id = Guid.Parse(results.EntityID);
                        vm.SelectSearchEntity(results);
                        next_btn.Opacity = 1;
                        await searchPage.Navigation.PopAsync();
                    };

                    await Navigation.PushAsyncSingle(searchPage);
                }
                else if (entity_type.Text == Strings.title_doctor_prof)
                {
                    var vmSearch = new DoctorSearchViewModel();

                    var searchPage = await BaseContentPage.BuildPage<SearchShareDoctorsPage>(vmSearch);

                    vmSearch.ItemSelected += async (s2, e2) =>
                    {
                        // Same handling as the patient branch, for the doctor search results.
                        var results = (RecentEntity)e2.Content;
                        entity_id = Guid.Parse(results.EntityID);
                        vm.SelectSearchEntity(results);
                        next_btn.Opacity = 1;
                        await searchPage.Navigation.PopAsync();
                    };

                    await Navigation.PushAsyncSingle(searchPage);
                }
                else if (entity_type.Text == Strings.title_employee)
                {
                    var vmSearch = new EmployeeSearchViewModel();

                    var searchPage = await BaseContentPage.BuildPage<SearchShareEmployeePage>(vmSearch);

                    vmSearch.ItemSelected += async (s2, e2) =>
                    {
                        // Same handling as the patient branch, for the employee search results.
                        var results = (RecentEntity)e2.Content;
                        entity_id = Guid.Parse(results.EntityID);
                        vm.SelectSearchEntity(results);
                        next_btn.Opacity = 1;
                        await searchPage.Navigation.PopAsync();
                    };

                    await Navigation.PushAsyncSingle(searchPage);
                }
            };

            // Stacked top to bottom: the custom bar, the type dropdown, then the search bar.
            Content = new StackLayout
            {
                Children =
                {
                    nav_bar, entity_type, entity_search
                }
            };
        }
    }
}
