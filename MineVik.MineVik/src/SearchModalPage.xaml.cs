/*
 * Modal page for searching the schedule search view model's items and picking one. The list and a
 * "no results" label bind to the view model's NoResults flag in opposite ways, so only one of them
 * shows at a time, and the list's rows come from SearchItemsSource. Typing asks the view model to
 * filter only when the text becomes blank, while submitting non-blank text filters by it.
 * Selecting an item reports it to the view model and closes the modal, and the cross button and
 * the hardware back button also close it.
 */
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineVik.MineVik
{
    public class SearchModalPage : BaseContentPage
    {
        private StackLayout bar_layout;
        protected ListView list;
        protected BaseSearchBar searchBar;
        private ScheduleSearchViewModel vm;

        public SearchModalPage(ScheduleSearchViewModel v)
        {
            vm = v;
            BindingContext = vm;

            Title = Strings.title_search;

            list = new ListView
            {
                RowHeight = 60,
                ItemTemplate = new DataTemplate(typeof(RadioCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent
            };
            list.SetBinding(ListView.ItemsSourceProperty, nameof(vm.SearchItemsSource));
            // NegateBooleanConverter inverts NoResults, so the list is hidden exactly when the
            // label below is shown.
            Binding nrb = new Binding(nameof(vm.NoResults), converter: new NegateBooleanConverter());
            list.SetBinding(IsVisibleProperty, nrb);
            list.ItemSelected += (sender, e) =>
            {
                // ItemSelected also fires with a null item when the selection is cleared, and that
                // case must not reach the view model.
                if (e.SelectedItem == null)
                {
                    return;
                }

                // The cast assumes every item in SearchItemsSource is a SelectableIdItem; any
                // other type would throw here.
                vm.SearchModalSelected((SelectableIdItem)e.SelectedItem);
                Navigation.PopModalAsync();
            };

            searchBar = new BaseSearchBar()
            {
                GlassType = GlassType.Glass100,
                Margin = new Thickness(10, 0, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchBar.SetBinding(BaseSearchBar.PlaceholderProperty, nameof(vm.Placeholder));
            // Non-blank typing does nothing here, because EmptyText only acts on blank text;
            // filtering by real text waits for Completed.
            searchBar.TextChanged += (sender, e) =>
            {
                EmptyText(searchBar.Text);
            };
            searchBar.Completed += (sender, e) =>
            {
                FilterSearch(searchBar.Text);
            };

            // BuildHeader copies Title into its label once, so Title has to be set before this
            // call and later changes to it are not shown.
            var header_bar = BuildHeader();

            bar_layout = new StackLayout()
            {
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { header_bar, searchBar }
            };

            var no_results_label = new Label
            {
                Text = Strings.no_results,
                FontSize = 24,
                Opacity = 0.5,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            no_results_label.SetBinding(IsVisibleProperty, nameof(vm.NoResults));

            Content = new StackLayout()
            {
                Children = { bar_layout, list, no_results_label }
            };
        }

        private AbsoluteLayout BuildHeader()
        {
            AbsoluteLayout layout = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the button is 40 wide on iOS, 50 on Android and 0 elsewhere.
            var view_button = new ViewButton()
            {
                ShapeType = ShapeType.Circle,
                BackgroundColor = Color.FromHex(Colors.primary),
                StrokeWidth = 0,
                WidthRequest = Device.OnPlatform(40, 50, 0),
                MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
                HeightRequest = Device.OnPlatform(40, 50, 0),
                MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                View = new CrossIcon
                {
                    LineWidth = 3,
                    LineHeight = 24,
                    IconColor = Color.White
                }
            };

            view_button.Clicked += (sender, e) =>
            {
                Navigation.PopModalAsync();
            };

            // The 55 left margin keeps the title to the right of the button, which is up to 50
            // wide plus its own 10 margin.
            Label title = new Label
            {
                Text = Title,
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(55, 0, 0, 0),
            };

            // Both children get proportional bounds covering the whole header, so they overlap and
            // only the margins keep them apart.
            layout.Children.Add(view_button, 
                new Rectangle(0, 0, 1, 1), 
                AbsoluteLayoutFlags.All);
            layout.Children.Add(title, 
                new Rectangle(0, 0, 1, 1), 
                AbsoluteLayoutFlags.All);
            return layout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing on appear opens the keyboard as soon as the modal shows.
            searchBar.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            searchBar.Unfocus();
        }

        /// <summary>
        /// Example: clearing the bar to "" calls vm.FilterSearch(""), while typing "abc" leaves the
        /// current results in place.
        /// </summary>
        protected void EmptyText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                vm.FilterSearch(text);
            }
        }

       protected void FilterSearch(string filter)
        {
            // Blank submissions are ignored here; blank text reaches the view model only through
            // EmptyText.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return;
            }

            vm.FilterSearch(filter);
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync();
            // Returning true marks the back press as handled, so the default back handling does
            // not also run after the modal has been popped.
            return true;
        }
    }
}
