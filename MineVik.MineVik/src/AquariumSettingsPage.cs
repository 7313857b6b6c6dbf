/*
 * Builds the aquarium settings screen as a table with two sections. The library section holds
 * radio-style cells for fixed library IDs, optional feature-gated IDs and the view model's own
 * libraries. The general section holds a watermark-position chooser and a cache-clear action. All
 * library cells are kept in _libraries and share one checked cell in _selected_radio_cell. Once
 * every cell exists, SelectDefaultLibrary checks the cell matching the view model's
 * SelectedLibraryID. A tap then updates the checks, tells the view model only if the choice
 * changed, and pops the page.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Aquarium;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;
using MineVik.MobileShared.Popups;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class AquariumSettingsPage : BaseContentPage
    {
        /// <summary>
        /// Also set as BindingContext; it supplies the library list, the selected library ID and
        /// the cache-clearing call.
        /// </summary>
        AquariumViewModel _vm;
        /// <summary>
        /// Every library cell, in the order it was added to the section; used both to find the
        /// default and to uncheck all cells on a change.
        /// </summary>
        List<AquariumSettingsRadioButtonCell> _libraries;
        /// <summary>
        /// The checked cell; stays null until a cell's ID matches the view model's selected ID.
        /// </summary>
        AquariumSettingsRadioButtonCell _selected_radio_cell;

        public AquariumSettingsPage (AquariumViewModel vm)
        {
            Title = global::MineVik.MineVik.Resources.Strings.title_settings;
            _vm = vm;
            BindingContext = _vm;
            // Must exist before SetupLayout runs, because PopulateLibrary adds every cell to it.
            _libraries = new List<AquariumSettingsRadioButtonCell> ();
            SetNavBarColor (Color.FromHex (global::MineVik.MineVik.Resources.Colors.aquarium_primary));
            SetupLayout ();
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            // Runs on every appearance, so the dark status bar colour is restored after other
            // pages change it, and the menu swipe gesture is re-enabled.
            App.Current.SetStatusbarColor (Color.FromHex (global::MineVik.MineVik.Resources.Colors.aquarium_primary_dark));
            HamburgerMenu.mdp.IsGestureEnabled = true;
        }

        private void SetupLayout ()
        {
            // HasUnevenRows lets refresh_cell's explicit Height below take effect.
            TableView settings_table = new TableView {
                Intent = TableIntent.Settings,
                HasUnevenRows = true
            };
            TableRoot root = new TableRoot ();
            settings_table.Root = root;

            TableSection library_section = new TableSection (global::MineVik.MineVik.Resources.Strings.ts_library);
            root.Add (library_section);
            // Fills the section and checks the default cell before the general section is built.
            PopulateLibrary (library_section);

            TableSection general_section = new TableSection (global::MineVik.MineVik.Resources.Strings.ts_general);
            root.Add (general_section);

            DetailSettingsContentViewTableCell watermark_cell = new DetailSettingsContentViewTableCell {
                Title = global::MineVik.MineVik.Resources.Strings.watermark_position_title,
                Description = global::MineVik.MineVik.Resources.Strings.watermark_position_desc,
                ContentView = GetWatermarkPositionIcon ()
            };
            // Each tap creates a new popup opened on the stored position; choosing a position
            // saves it, rebuilds the cell's icon from the saved value and closes the popup.
            watermark_cell.Tapped += (object sender, EventArgs e) => {
                var popup = new ScreenPositionChooserPopup (Program.WatermarkPosition);
                popup.Title = global::MineVik.MineVik.Resources.Strings.watermark_popup_title;
                popup.SelectedPosition += (s, args) => {
                    // args.Content is expected to carry a ScreenPosition value.
                    Program.WatermarkPosition = (global::MineVik.DataModel.ScreenPosition)args.Content;
                    watermark_cell.ContentView = GetWatermarkPositionIcon ();
                    PopupLayout.DismissLayout ();
                };
                PopupLayout.ShowPopup (popup);
            };

            general_section.Add (watermark_cell);

            SettingsCell refresh_cell = new SettingsCell {
                Title = global::MineVik.MineVik.Resources.Strings.btn_refresh,
                Description = global::MineVik.MineVik.Resources.Strings.desc_refresh
            };
            // Clearing is guarded by a confirmation: confirming clears all cached data, closes the
            // popup and leaves this page, while cancelling only closes the popup.
            refresh_cell.Tapped += (object sender, EventArgs e) => {
                ConfirmPopup p = new ConfirmPopup {
                    Title = global::MineVik.MineVik.Resources.Strings.confirm,
                    Message = global::MineVik.MineVik.Resources.Strings.confirm_aquarium_clear_cache
                };
                p.Confirmed += (s, args) => {
                    _vm.ClearAllCacheData ();
                    PopupLayout.DismissLayout ();
                    Navigation.PopAsync ();
                };
                p.Cancelled += (s, args) => {
                    PopupLayout.DismissLayout ();
                };
                PopupLayout.ShowPopup (p);
            };
            general_section.Add (refresh_cell);

            // A fixed height is set only on iOS. A 320x480 screen in either orientation gives 75,
            // any other size gives 60, and other platforms keep the default row height.
            if (Device.OS == TargetPlatform.iOS) {
                // && binds tighter than ||, so this reads as (320 wide and 480 high) or (480 wide
                // and 320 high).
                if (App.PageWidth == 320 && App.PageHeight == 480 || App.PageWidth == 480 && App.PageHeight == 320) {
                    refresh_cell.Height = 75;
                } else {
                    refresh_cell.Height = 60;
                }
            }

            Content = settings_table;
        }

        void PopulateLibrary (TableSection library_section)
        {
            // These fixed IDs are compared with the view model's SelectedLibraryID, so renaming
            // one stops a stored selection from being checked.
            AquariumSettingsRadioButtonCell everything = new AquariumSettingsRadioButtonCell {
                ID = "EVERYTHING",
                Title = global::MineVik.MineVik.Resources.Strings.lt_everything
            };
            everything.Tapped += LibraryTapped;
            library_section.Add (everything);
            _libraries.Add (everything);

            AquariumSettingsRadioButtonCell movies = new AquariumSettingsRadioButtonCell {
                ID = "MOVIES",
                Title = global::MineVik.MineVik.Resources.Strings.lt_movies
            };
            movies.Tapped += LibraryTapped;
            library_section.Add (movies);
            _libraries.Add (movies);

            AquariumSettingsRadioButtonCell stills = new AquariumSettingsRadioButtonCell {
                ID = "STILLS",
                Title = global::MineVik.MineVik.Resources.Strings.lt_stills
            };
            stills.Tapped += LibraryTapped;
            library_section.Add (stills);
            _libraries.Add (stills);

            AquariumSettingsRadioButtonCell manufacturer = new AquariumSettingsRadioButtonCell {
                ID = "MANUFACTURER",
                Title = global::MineVik.MineVik.Resources.Strings.lt_manufacturer
            };
            manufacturer.Tapped += LibraryTapped;
            library_section.Add (manufacturer);
            _libraries.Add (manufacturer);

            AquariumSettingsRadioButtonCell user = new AquariumSettingsRadioButtonCell {
                ID = "USER",
                Title = global::MineVik.MineVik.Resources.Strings.lt_user
            };
            user.Tapped += LibraryTapped;
            library_section.Add (user);
            _libraries.Add (user);

            // These two cells appear only when the Aquarium3 feature is supported, and they sit
            // between USER and RECENTLYPLAYED.
            if (Program.FeatureSupported (enumAppFeature.Aquarium3)) {
                AquariumSettingsRadioButtonCell recently_added = new AquariumSettingsRadioButtonCell {
                    ID = "RECENTLYADDED",
                    Title = global::MineVik.MineVik.Resources.Strings.lt_recently_added
                };
                recently_added.Tapped += LibraryTapped;
                library_section.Add (recently_added);
                _libraries.Add (recently_added);

                AquariumSettingsRadioButtonCell hidden = new AquariumSettingsRadioButtonCell {
                    ID = "HIDDEN",
                    Title = global::MineVik.MineVik.Resources.Strings.lt_hidden
                };
                hidden.Tapped += LibraryTapped;
                library_section.Add (hidden);
                _libraries.Add (hidden);
            }

            AquariumSettingsRadioButtonCell recently_played = new AquariumSettingsRadioButtonCell {
                ID = "RECENTLYPLAYED",
                Title = global::MineVik.MineVik.Resources.Strings.lt_recently_played
            };
            recently_played.Tapped += LibraryTapped;
            library_section.Add (recently_played);
            _libraries.Add (recently_played);

            // Data-driven libraries follow the built-ins; their IDs come from the view model's
            // data and take part in the same ID matching.
            foreach (AquariumLibrary l in _vm.AquariumLibraries) {
                AquariumSettingsRadioButtonCell c = new AquariumSettingsRadioButtonCell {
                    ID = l.ID,
                    Title = l.Name
                };
                c.Tapped += LibraryTapped;
                library_section.Add (c);
                _libraries.Add (c);
            }

            // If no cell's ID matches, no cell is checked and _selected_radio_cell stays null, so
            // the first tap on any cell counts as a change.
            SelectDefaultLibrary ();
        }

        void SelectDefaultLibrary ()
        {
            // The first matching cell wins and the scan stops there, so duplicate IDs check only
            // the earliest cell.
            foreach (AquariumSettingsRadioButtonCell c in _libraries) {
                if (c.ID == _vm.SelectedLibraryID) {
                    _selected_radio_cell = c;
                    _selected_radio_cell.IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The page pops on every tap, but LibrarySelected runs only when UpdateRadioBtns reports a
        /// change.
        /// </summary>
        async void LibraryTapped (object sender, EventArgs args)
        {
            AquariumSettingsRadioButtonCell selected_cell = (AquariumSettingsRadioButtonCell)sender;
            if (UpdateRadioBtns (selected_cell)) {
                _vm.LibrarySelected (selected_cell.ID);
            }
            await Navigation.PopAsync ();
        }

        /// <summary>
        /// Returns false when the tapped cell's ID equals the checked cell's ID. Otherwise it
        /// unchecks every cell, checks the tapped one and returns true. For example, with
        /// EVERYTHING checked, tapping MOVIES clears all checks, checks MOVIES and returns true.
        /// </summary>
        bool UpdateRadioBtns (AquariumSettingsRadioButtonCell selected)
        {
            if (_selected_radio_cell != null && _selected_radio_cell.ID == selected.ID) {
                return false;
            }
            foreach (AquariumSettingsRadioButtonCell c in _libraries) {
                c.IsSelected = false;
            }
            _selected_radio_cell = selected;
            _selected_radio_cell.IsSelected = true;
            return true;
        }

        /// <summary>
        /// Builds an embedded SVG resource name from the ResourceLoader type's namespace plus a
        /// file name. Off and the seven corner and edge positions leave the initial fill_color.svg,
        /// while Center and any unlisted value use grid.svg.
        /// </summary>
        View GetWatermarkPositionIcon ()
        {
            DataModel.ScreenPosition position = Program.WatermarkPosition;
            string watermark_position_icon = typeof (global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".fill_color.svg";
            switch (position) {
            case global::MineVik.DataModel.ScreenPosition.Off:
                watermark_position_icon = typeof (global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".fill_color.svg";
                break;
            case global::MineVik.DataModel.ScreenPosition.Center:
                watermark_position_icon = typeof (global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".grid.svg";
                break;
            case global::MineVik.DataModel.ScreenPosition.TopLeft:
            case global::MineVik.DataModel.ScreenPosition.TopCenter:
            case global::MineVik.DataModel.ScreenPosition.TopRight:
            case global::MineVik.DataModel.ScreenPosition.CenterRight:
            case global::MineVik.DataModel.ScreenPosition.BottomRight:
            case global::MineVik.DataModel.ScreenPosition.BottomCenter:
            case global::MineVik.DataModel.ScreenPosition.BottomLeft:
                break;
            default:
                watermark_position_icon = typeof (global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace + ".grid.svg";
                break;
            }

            // A new 30x30 centred image is returned on each call; the watermark handler swaps it
            // into the cell's ContentView.
            NControl.Controls.SvgImage watermark_position_image = new NControl.Controls.SvgImage () {
                SvgAssemblyType = typeof (global::MineVik.MineVik.Resources.SVG.ResourceLoader),
                SvgResource = watermark_position_icon,
                HeightRequest = 30, WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
            };
            return watermark_position_image;
        }
    }
}
