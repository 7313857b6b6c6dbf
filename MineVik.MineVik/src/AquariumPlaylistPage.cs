/*
 * Playlist tab view that shows a playlist card above a list of AquariumPlaylistCell rows bound to
 * PlaylistItemsSource. Tapping a row runs AddRemoveVideoCommand with that item's Presentation. As
 * in the other pages, an AquariumPageItem context is swapped for its VM, and its PopupLayout is
 * handed to the playlist card.
 */
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik
{
    public class AquariumPlaylistPage : ContentView
    {
        AquariumViewModel _view_model;
        AquariumPlaylistCard _playlist_card;

        public AquariumPlaylistPage ()
        {
            SetupLayout();
        }

        void SetupLayout()
        {
            _playlist_card = new AquariumPlaylistCard(){
                Margin = new Thickness(10, 10, 10, 10)
            };

            ListView playlist_list = new ListView()
            {
                Footer = "",
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(AquariumPlaylistCell))
            };

            playlist_list.SetBinding(ListView.ItemsSourceProperty, new Binding("PlaylistItemsSource"));

            playlist_list.ItemSelected += (sender, e) => {

                // Ignores the null-selection event raised when the selection is cleared below.
                if (e.SelectedItem == null)
                    return;

                var p = (AquariumPresentationItem)e.SelectedItem;
                // Clearing the selection lets the same row be tapped again.
                playlist_list.SelectedItem = null;

                // Passes the item's Presentation, not the AquariumPresentationItem itself, to the
                // command.
                _view_model.AddRemoveVideoCommand.Execute(p.Presentation);
            };

            var layout = new StackLayout()
            {
					BackgroundColor = Color.FromHex (Colors.aquarium_bg),
                Children =
                {
                    _playlist_card,
                    playlist_list
                }
            };

            Content = layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Rebinding to _view_model re-enters this override, and the equality check stops it
            // there. A context of any other type makes the cast throw.
            if(BindingContext != null && BindingContext != _view_model)
            {
                var page_item = (AquariumPageItem)BindingContext;
                _view_model = page_item.VM;
                _playlist_card.pop_layout = page_item.PopupLayout;
                BindingContext = _view_model;
            }
        }
    }
}
