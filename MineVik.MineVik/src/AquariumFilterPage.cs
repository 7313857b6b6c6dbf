/*
 * Builds a search view for aquarium presentations: a filter card on top, then a list and a media
 * grid that both bind to FilterItemsSource, with ListMode and GridMode choosing which one shows.
 * Picking an entry in either view clears the list selection, unfocuses the search box and hands
 * the item's Presentation to PresentationSelectedCommand. The view expects its BindingContext to
 * arrive as an AquariumPageItem. OnBindingContextChanged then swaps in that item's view model,
 * passes the popup wrapper to the filter card, and subscribes to the view model's search,
 * download-failure and grid-refresh events. Until that happens, the view-model and popup fields
 * are null.
 */
using System;
using MineVik.DataModel.Core;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class AquariumFilterPage : ContentView
    {

        /// <summary>
        /// Popup host taken from the page item; shows the download-failure notice and is handed on
        /// to the filter card.
        /// </summary>
        private PopupWrapper pop_layout;
        private AquariumFilterCard filter_card;
        private ListView filter_list;
        private MediaGridView _presentation_grid;

        /// <summary>
        /// Taken from AquariumPageItem.VM; every command and event this view uses goes through it.
        /// </summary>
        private AquariumViewModel _view_model;

        public AquariumFilterPage ()
        {
            SetupLayout ();
        }

        /// <summary>
        /// Lets a parent page put the cursor in the search box without reaching into the card.
        /// </summary>
        public void SearchBarFocus ()
        {
            filter_card.FocusSearch ();
        }

        private void SetupLayout ()
        {
            filter_card =
                new AquariumFilterCard () {
                    Margin = new Thickness (10, 10, 10, 10)
                };

            filter_list = new ListView () {
                ItemTemplate = new DataTemplate (typeof(AquariumCell)),
                Footer = "",
                BackgroundColor = Color.White,
                HasUnevenRows = true
            };
            // These paths resolve against the view model, because OnBindingContextChanged replaces
            // the page item with it.
            filter_list.SetBinding (ItemsView<Cell>.ItemsSourceProperty, "FilterItemsSource");
            filter_list.SetBinding (VisualElement.IsVisibleProperty, "ListMode");
            // Setting SelectedItem to null below raises this event again, so the null check ends
            // that second call before the command could run twice.
            filter_list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                var item = e.SelectedItem;

                if (item == null) {
                    return;
                }

                var presentation = ((AquariumPresentationItem)item);
                // Clearing the selection lets the same row be tapped again and still raise
                // ItemSelected.
                filter_list.SelectedItem = null;
                filter_card.UnfocusSearch ();
                _view_model.PresentationSelectedCommand.Execute (presentation.Presentation);
            };

            _presentation_grid = new MediaGridView () {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ShowCheckbox = true,
                CheckboxColor = Color.FromHex (Colors.aquarium_primary_dark),
            };
            _presentation_grid.SetBinding (MediaGridView.ItemsSourceProperty, "FilterItemsSource");
            _presentation_grid.SetBinding (VisualElement.IsVisibleProperty, "GridMode");
            _presentation_grid.ItemSelected += (object sender, ContentEventArgs e) => {
                var item = e.Content;

                if (item == null) {
                    return;
                }

                var presentation = ((AquariumPresentationItem)item);
                // Clears the list's selection, not the grid's, then follows the same path as a
                // list tap.
                filter_list.SelectedItem = null;
                filter_card.UnfocusSearch ();
                _view_model.PresentationSelectedCommand.Execute (presentation.Presentation);
            };

            StackLayout layout =
                new StackLayout () {
                    BackgroundColor = Color.FromHex (Colors.aquarium_bg),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            layout.Children.Add (filter_card);
            layout.Children.Add (filter_list);
            layout.Children.Add (_presentation_grid);

            Content = layout;
        }

        /// <summary>
        /// Handler for the view model's RefreshGrid event; the null check covers a raise before the
        /// grid exists.
        /// </summary>
        private void RefreshGrid (object sender, EventArgs args)
        {
            if (_presentation_grid != null)
                _presentation_grid.RefreshGrid ();
        }

        /// <summary>
        /// Runs EmptySearchCommand only for null, empty or whitespace text, e.g. "  ", and passes
        /// that text on; any other text does nothing.
        /// </summary>
        protected void EmptyText (String text)
        {
            if (String.IsNullOrWhiteSpace (text)) {
                _view_model.EmptySearchCommand.Execute (text);
            }
        }

        /// <summary>
        /// Blank input is dropped; a filter such as "reef" reaches FilterSearchCommand unchanged.
        /// </summary>
        protected void FilterSearch (String filter)
        {
            if (String.IsNullOrWhiteSpace (filter)) {
                return;
            }
            _view_model.FilterSearchCommand.Execute (filter);
        }

        /// <summary>
        /// BeginRefresh touches the list, so it is posted to the main thread whichever thread
        /// raised the event.
        /// </summary>
        private void BeginSearch (object s, EventArgs args)
        {
            Device.BeginInvokeOnMainThread (() => {
                filter_list.BeginRefresh ();
            });
        }

        private void EndSearch (object s, EventArgs args)
        {
            Device.BeginInvokeOnMainThread (() => {
                filter_list.EndRefresh ();
            });
        }

        private void MediaFailedDownload (object sender, EventArgs ags)
        {
            NotificationPopup notify_fail = new NotificationPopup () {
                Title = Strings.download_failed,
                Message = Strings.download_failed_message
            };
            notify_fail.Confirmed += (s, args) => {
                pop_layout.DismissLayout ();
            };
            // Lets a tap on the background dismiss the notice as well as its confirm button.
            pop_layout.EnableBackgroundGesture = true;


            Device.BeginInvokeOnMainThread (() => pop_layout.ShowPopup (notify_fail));
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();
            if (BindingContext != null && BindingContext != _view_model) {
                var item = (AquariumPageItem)BindingContext;
                _view_model = item.VM;
                pop_layout = item.PopupLayout;

                filter_card.pop_layout = pop_layout;

                this.BindingContext = _view_model;
                // Runs on the new view model before this view attaches its own handlers below.
                _view_model.ClearAquariumFilterEvents ();
                _view_model.BeginSearch += BeginSearch;
                _view_model.EndSearch += EndSearch;
                _view_model.MediaFailedDownload += MediaFailedDownload;
                // Removing before adding keeps this view's RefreshGrid handler attached once, even
                // if the handler was already on this view model.
                _view_model.RefreshGrid -= RefreshGrid;
                _view_model.RefreshGrid += RefreshGrid;
            }
        }
    }
}
