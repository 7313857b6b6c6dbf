/*
 * Shows a card of playlist controls: a dropdown showing PlaylistSelection that opens a playlist
 * chooser, a share button, and two buttons that run the view model's play-all and play-selected
 * commands. The layout is a two-row grid of six equal columns. The dropdown takes five columns and
 * the share button the sixth, while the play buttons split the second row three and three. When
 * the BindingContext arrives as an AquariumPageItem, it is replaced by that item's view model.
 * pop_layout must be assigned by the owner before the dropdown or share button is used, since both
 * show their popups through it.
 */
using System;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.MineVik
{
    public class AquariumPlaylistCard : ContentView
    {
        private ImageButton play_all_btn, play_selected_btn;
        private AquariumViewModel view_model;

        /// <summary>
        /// Set from outside; the playlist chooser and share prompt are shown and dismissed through
        /// it.
        /// </summary>
        public PopupWrapper pop_layout { get; set; }

        public AquariumPlaylistCard ()
        {
            SetupLayout ();
        }

        private void SetupLayout ()
        {

            Label playlist_label =
                new Label {
                    Text = Strings.label_playlist_filter,
                    FontSize = 16,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };

            DropDownButton playlist_dd =
                new DropDownButton () {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 25,
                    TextColor = Color.White,
                    BorderRadius = 5,
                    BackgroundColor = Color.FromHex (Colors.aquarium_primary_dark), 
                };
            playlist_dd.Clicked += PlaylistClicked;
            // Shows the current playlist name from the view model.
            playlist_dd.SetBinding (DropDownButton.TextProperty, "PlaylistSelection");

            play_all_btn =
                new ImageButton () {
                    HeightRequest = 35,
                    Image = "play_arrow.png",
                    ImageDimension = 25,
                    CornerRadius = Device.OnPlatform(5, 6, 0),
                    Padding = 0, 
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ButtonColor = Color.FromHex (Colors.aquarium_primary_dark)
                };
            play_all_btn.Clicked += (object sender, EventArgs e) => {
                // Both play commands run without a parameter; the view model decides what to play.
                view_model.PlayAllPlaylistCommand.Execute (null);
            };

            play_selected_btn =
                new ImageButton () {
                    HeightRequest = 35,
                    Image = "play_arrow_check.png",
                    ImageWidth = 50,
                    ImageHeight = 25,
                    CornerRadius = Device.OnPlatform(5, 6, 0),
                    Padding = 0, 
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ButtonColor = Color.FromHex (Colors.aquarium_primary_dark)
                };
            play_selected_btn.Clicked += (object sender, EventArgs e) => {
                view_model.PlaySelectedCommand.Execute (null);
            };

            ImageButton open_playlist_btn =
                new ImageButton () {
                    HeightRequest = 30,
                    Image = "share_wht.png",
                    ImageWidth = 20,
                    ImageHeight = 20,
                    CornerRadius = Device.OnPlatform(5, 6, 0),
                    Padding = 0, 
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ButtonColor = Color.FromHex (Colors.aquarium_primary_dark)
                };
            open_playlist_btn.Clicked += (object sender, EventArgs e) => {
                // With no patient selected, no popup appears and the view model's no-patient
                // handler runs instead.
                if(view_model.Patient != null){
                    ConfirmPopup share_popup = new ConfirmPopup(){ Title = Strings.pu_title_share_playlist };
                    // Confirm always shares with true and closes the popup, in either branch
                    // below.
                    share_popup.Confirmed += (object sender2, global::MineVik.MobileShared.ContentEventArgs e2) => {
                        view_model.SharePlaylist(true);
                        pop_layout.DismissLayout();
                    };

                    // When QueuedPlaylist is true, confirm shares everything (true) and deny
                    // shares only the selection (false); otherwise it is a yes/no prompt where no
                    // just closes the popup.
                    if(view_model.QueuedPlaylist()){
                        share_popup.Message = Strings.pu_playlist_share_message;
                        share_popup.ConfirmBtnText = Strings.pu_option_all;
                        share_popup.DenyBtnText = Strings.pu_option_selected;

                        share_popup.Cancelled += (object sender2, global::MineVik.MobileShared.ContentEventArgs e2) => {
                            view_model.SharePlaylist(false);
                            pop_layout.DismissLayout();
                        };   
                    }
                    else {
                        share_popup.Message = Strings.aq_playlist_shared;
                        share_popup.ConfirmBtnText = Strings.yes;
                        share_popup.DenyBtnText = Strings.no;

                        share_popup.Cancelled += (object sender2, global::MineVik.MobileShared.ContentEventArgs e2) => {
                            pop_layout.DismissLayout();
                        };
                    }
                    pop_layout.EnableBackgroundGesture = true;
                    pop_layout.ShowPopup(share_popup);
                    // Returns so the no-patient handler below runs only when Patient is null.
                    return;
                }
                view_model.OnSharedWithNoPatientSelected();
            };

            Grid grid_selection = new Grid { RowSpacing = 5, ColumnSpacing = 15 };
            grid_selection.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The bottom padding also varies by platform: 10 on iOS, 15 on Android, 0 on WinPhone.
            grid_selection.Padding = new Thickness(15, 10, 15, Device.OnPlatform(10, 15, 0));
            grid_selection.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (30, GridUnitType.Absolute) });
            grid_selection.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (35, GridUnitType.Absolute) });


            // Six star columns share what is left after 30 of side padding and 75 of spacing; a
            // 330-wide card leaves 225, so each column is 37.5.
            for(var i = 0; i < 6; i++){
                grid_selection.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength (1, GridUnitType.Star) });
            }

            // The dropdown starts in column 0 and spans five columns, and the share button fills
            // column 5 of the same row.
            grid_selection.Children.Add (playlist_dd, 0, 0);
            Grid.SetColumnSpan (playlist_dd, 5);
            grid_selection.Children.Add (open_playlist_btn, 5, 0);
            grid_selection.Children.Add (play_all_btn, 0, 1);
            Grid.SetColumnSpan (play_all_btn, 3);
            grid_selection.Children.Add (play_selected_btn, 3, 1);
            Grid.SetColumnSpan (play_selected_btn, 3);

            Content = new Card (){
                CornerRadius = 0,
                Content = grid_selection
            };
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();
            // Same guard as the filter page: after BindingContext is set to the view model, the
            // repeat call is skipped, so it is never cast to AquariumPageItem.
            if (BindingContext != null && BindingContext != view_model) {
                view_model = ((AquariumPageItem)BindingContext).VM;
                this.BindingContext = view_model;
            }
        }

        private void PlaylistClicked (object sender, EventArgs e)
        {

            // The chooser binds to this card's view model, so its option list and current
            // selection come from there.
            ChoosePlaylistPopup playlist_popup = new ChoosePlaylistPopup ();
            playlist_popup.BindingContext = view_model;
            playlist_popup.ItemSelected += (s, args) => {
                // The chosen row's Source, not the RadioButtonItem itself, is passed to
                // PlaylistOptionSelectedCommand.
                var selection = ((global::MineVik.MobileShared.RadioButtonItem)args.Content).Source;
                this.view_model.PlaylistOptionSelectedCommand.Execute (selection);
                pop_layout.DismissLayout ();
            };

            // Subscribing before ShowPopup lets the chooser resize whenever the wrapper's size
            // changes while it is open.
            pop_layout.SizeChanged += playlist_popup.PageSizeChanged;
            pop_layout.ShowPopup (playlist_popup);
        }
    }
}
