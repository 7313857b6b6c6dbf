/*
 * Builds a search screen from a colored bar (history icon plus search box), a results list and a
 * "no results" label, all bound to the given BaseSearchViewModel. Typing and submitting route to
 * view model commands, while the view model's BeginSearch and EndSearch events drive the list's
 * refresh spinner. The history icon asks for confirmation before clearing the view model's cache.
 * Back navigation swaps the stack's root for a new HomePage instead of popping normally.
 */
namespace MineVik.MineVik
{
    using System;
    using System.Linq;

    using Xamarin.Forms;

    using global::MineVik.DataModel;
    using global::MineVik.DataModel.Settings;
    using global::MineVik.MobileShared;
    using global::MineVik.MobileShared.Popups;
    using global::MineVik.MobileShared.Views;
    using global::MineVik.MineVik.Resources;
    using global::MineVik.MineVik.ViewModels;

    public class SearchPage : BaseContentPage
    {
        /// <summary>
        /// Assigned in the constructor to the horizontal bar; SearchBarColor reads and writes its
        /// background.
        /// </summary>
        private StackLayout bar_layout;

        public Color SearchBarColor
        {
            get { return bar_layout.BackgroundColor; }
            // The setter also passes the color to SetNavBarColor, so the navigation bar follows
            // the search bar.
            set {
                bar_layout.BackgroundColor = value;
                SetNavBarColor(bar_layout.BackgroundColor);
            }
        }

        protected ListView list;
        protected BaseSearchBar searchBar;

        /// <summary>
        /// Starts false and becomes true once the page has disappeared.
        /// </summary>
        protected bool needsShowRecentOnAppearing;

        public SearchPage(BaseSearchViewModel view_model)
        {
            this.Title = Strings.title_search;

            needsShowRecentOnAppearing = false;

            var vm = view_model;
            // The handlers marshal onto the main thread before touching the list; they read the
            // list field when they run, so it is already assigned by then.
            vm.BeginSearch += (sender, e) => Device.BeginInvokeOnMainThread(() => {
                list.BeginRefresh();
            });
            vm.EndSearch += (sender, e) => Device.BeginInvokeOnMainThread(() => {
                list.EndRefresh();
            } );
            this.BindingContext = vm;

            list = new ListView {
                RowHeight = 60,
                ItemTemplate = new SearchDataTemplateSelector(),
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
            };
            // Do NOT add CACHING to LISTVIEW! It WILL lead to bugs when opening
            // modal dialog WHILE refreshing the list using PULLTOREFRESH!!
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ItemsSource"));
            // HasResults hides the list while NoResults shows the label below it.
            list.SetBinding(ListView.IsVisibleProperty, new Binding("HasResults"));
            list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // ends that second call.
                if(e.SelectedItem == null) {
                    return;
                }
                var bsvm = (BaseSearchViewModel)this.BindingContext;
                // Every selectable item is cast to RecentEntity, so any other item type throws
                // here.
                var item = (RecentEntity)e.SelectedItem;
                list.SelectedItem = null; // de-select
                bsvm.ItemSelectedCommand.Execute(item);
            };

            searchBar = new BaseSearchBar() {
                GlassType = GlassType.Secundary,
                Margin = new Thickness(10, 0, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            searchBar.SetBinding(BaseSearchBar.PlaceholderProperty, new Binding("Placeholder"));
            // TextChanged fires on each keystroke, but EmptyText only acts when the box becomes
            // blank.
            searchBar.TextChanged += (object sender, TextChangedEventArgs e) => EmptyText(searchBar.Text);
            // Filtering runs only when the user submits, not while typing.
            searchBar.Completed += (object sender, EventArgs e) => FilterSearch(searchBar.Text);

            Image img_history = new Image {
                Margin = new Thickness(10, -5, -5, 0),
                WidthRequest = 32,
                HeightRequest = 32,
                Source = "ic_history.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            img_history.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Both buttons dismiss the popup; only Confirmed clears the cache.
                    var popup = new ConfirmPopup
                    {
                        Title = Strings.confirm,
                        Message = Strings.pu_confirm_profile_history,
                    };
                    popup.Confirmed += (s, args) =>
                    {
                        vm.ClearCache();
                        PopupLayout.DismissLayout();
                    };
                    popup.Cancelled += (s, args) =>
                    {
                        PopupLayout.DismissLayout();
                    };
                    PopupLayout.ShowPopup(popup);
                })
            });

            var search_layout = new StackLayout
            {
                BackgroundColor = Color.FromHex(Colors.primary),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    img_history,
                    searchBar,
                }
            };

            // The bar keeps its primary color until SearchBarColor is set.
            bar_layout = search_layout;

            var no_results = new Label
            {
                Text = Strings.no_results,
                Opacity = 0.5,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            no_results.SetBinding(Label.IsVisibleProperty, new Binding("NoResults"));

            // Children stack top to bottom: bar, list, then label.
            Content = new StackLayout
            {
                Children = {
                    bar_layout,
                    list,
                    no_results,
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Focusing on every appearance brings the keyboard back up.
            searchBar.Focus();

            if (Device.OS == TargetPlatform.iOS) {
                ((BaseSearchViewModel)BindingContext).RefreshImagesCommand.Execute(null);
            }
            
            // The status bar takes the bar's current background, so a color set through
            // SearchBarColor carries over.
            App.Current.SetStatusbarColor(this.SearchBarColor);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            searchBar.Unfocus();

            // The view model is told after the flag is set.
            needsShowRecentOnAppearing = true;
            ((BaseSearchViewModel)BindingContext).OnDisappearing();
        }

        protected void EmptyText(string text)
        {
            // Whitespace counts as empty, so "  " also runs EmptySearchCommand, with "  " as its
            // argument.
            if(String.IsNullOrWhiteSpace(text)) {
                ((BaseSearchViewModel)BindingContext).EmptySearchCommand.Execute(text);
            }
        }
        protected void FilterSearch(string filter)
        {
            // Submitting blank or whitespace text runs no search.
            if(String.IsNullOrWhiteSpace(filter)) {
                return;
            }
            ((BaseSearchViewModel)BindingContext).FilterSearchCommand.Execute(filter);
        }

        protected override bool OnBackButtonPressed()
        {
            // Inserting HomePage before the first page makes it the new root, and PopToRootAsync
            // then removes every page above it, this one included; it is not awaited. Returning
            // true stops the default single-page pop.
            Navigation.InsertPageBefore(new HomePage(), Navigation.NavigationStack.First());
            Navigation.PopToRootAsync(true);
            return true;
        }
    }
}
