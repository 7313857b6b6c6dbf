/*
 * Drives the Aquarium page after a real log-in: filtering the media list, playing presentations
 * and playlists, sharing a playlist with a patient, reordering shared rows by dragging, and the
 * failure paths. OpenAquarium is the only way in; it navigates straight to the page and waits
 * until the presentations have loaded. Assertions read either the view model, the lists the page
 * shows, the lines Output.Printed gathers while an action runs, or the server's rows in
 * _app.Store. Store rows are read and changed only under Store.Sync. The one test that removes a
 * row puts it back at the same index, so the other tests see the same data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Views;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.Tests
{
    /// <summary>
    /// The Aquarium jobs, after a real log-in. The server grants no licence, so the home page has no
    /// Aquarium card and the patient profile no Aquarium option: each job starts from the page
    /// they push. Playing starts the Android player activity, which prints what it shows.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class AquariumJobTests
    {
        /// <summary>
        /// Titles as the server stores them in each presentation's "Description"; Title maps a
        /// row's ID back to one of these.
        /// </summary>
        const string Brushing = "Brushing with braces", Foods = "Foods to avoid", Bands = "Wearing rubber bands", Retainer = "Caring for your retainer";
        /// <summary>
        /// Patient IDs in the braced form that the "PatientID" of the AquariumShared rows holds;
        /// Anna already has Brushing shared before any test shares more.
        /// </summary>
        const string Anna = "{A0000000-0000-0000-0000-000000000001}", Ben = "{A0000000-0000-0000-0000-000000000002}";
        readonly AppFixture _app;
        public AquariumJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void Presentations_narrowed_by_diagnosis_treatment_text_and_library_and_the_one_chosen_plays()
        {
            AquariumPage page = OpenAquarium();
            var vm = (AquariumViewModel)page.BindingContext;
            var media = UI.Find<AquariumFilterPage>(page);
            // The unfiltered list holds all four presentations in this order.
            Assert.Equal(new[] { Brushing, Foods, Bands, Retainer }, Shown(media));

            // A diagnosis narrows the list and the treatments offered; a treatment narrows it too.
            Choose<ChooseDiagnosisPopup>(page, 0, "Class II malocclusion");
            // This diagnosis leaves only Bands and cuts the treatment choices down to "all" plus
            // Full braces.
            Assert.Equal(new[] { Bands }, Shown(media));
            Assert.Equal(new[] { Strings.op_all, "Full braces" }, UI.Run(() => vm.TreatmentOptionList.Select(o => o.ToString())));
            // The diagnosis goes back to "all" before the treatment is picked, so only the
            // treatment filter decides the next list.
            Choose<ChooseDiagnosisPopup>(page, 0, Strings.op_all);
            Choose<ChooseTreatmentPopup>(page, 1, "Full braces");
            Assert.Equal(new[] { Brushing, Foods, Bands }, Shown(media));
            var search = UI.Find<BaseSearchBar>(media);
            // "DIET" matches Foods although no title contains it, so the search looks at more than
            // the title; the mismatched case still matches.
            UI.Run(() => { search.Text = "DIET"; ((ISearchBarController)search).OnSearchButtonPressed(); });
            Assert.Equal(new[] { Foods }, Shown(media));
            // Clearing the text without pressing search restores the treatment-filtered three.
            UI.Run(() => search.Text = "");
            Assert.Equal(new[] { Brushing, Foods, Bands }, Shown(media));

            // A library chosen in the settings keeps only its presentations.
            Library(page, "Hygiene");
            // The Full braces filter still holds, so Hygiene narrows the three to two.
            Assert.Equal(new[] { Brushing, Foods }, Shown(media));

            // The player downloads the movie, decrypts it with its own key and plays it.
            string[] printed = Output.Printed(() => UI.Select<AquariumPresentationItem>(media, i => i.Title == Brushing), "VIDEO");
            Assert.Contains("ACTIVITY AquariumPlayerActivity", printed);
            // "VIDEO " is six characters long, so the rest of the line is the path of the frame
            // the player printed; it is decoded to check its size.
            var video = Android.Graphics.BitmapFactory.DecodeFile(printed.Single(l => l.StartsWith("VIDEO ")).Substring(6));
            // The player's frame is compared with the app's page size, cast to int.
            Assert.Equal(((int)App.PageWidth, (int)App.PageHeight), (video.Width, video.Height));
            // The recently played library lists what this device played, the latest first.
            Library(page, Strings.lt_recently_played);
            Assert.Equal(Brushing, Shown(media).First());
            // Leaves the library at everything; the other tests open the page expecting all four
            // titles.
            Library(page, Strings.lt_everything);
        }

        [Fact]
        public void A_playlist_chosen_plays_all_its_presentations_or_only_the_ones_checked()
        {
            AquariumPage page = OpenAquarium();
            var vm = (AquariumViewModel)page.BindingContext;
            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.aq_playlist_tab));
            var playlists = UI.Find<AquariumPlaylistPage>(page);
            // The default playlist lists its presentations in its own order, not in the media
            // tab's order.
            Assert.Equal(new[] { Foods, Brushing, Bands }, Rows(playlists));

            UI.Tap(UI.Find<DropDownButton>(playlists));
            Pick(page, UI.WaitFind<ChoosePlaylistPopup>(page), "Retainer visit");
            Assert.Equal(new[] { Retainer, Bands }, Rows(playlists));
            // Selecting a playlist row toggles its IsShared flag, which serves as the row's check
            // mark: only Bands becomes true.
            UI.Select<AquariumPresentationItem>(playlists, i => i.Title == Bands);
            Assert.Equal(new[] { false, true }, UI.Run(() => vm.PlaylistItemsSource.Select(i => i.IsShared)));

            // Checked: only the movie checked plays; all: the custom picture first, as the playlist runs.
            string[] printed = Output.Printed(() => UI.Tap(PlayButton(playlists, "play_arrow_check.png")), "VIDEO");
            // The one checked presentation, Bands, is downloaded as a media file.
            Assert.Contains(printed, l => l.StartsWith("GET /MineVikWebServices/Aquarium/Media/elastics_wear_guide_"));
            // The next play must not start while the view model is still busy with the first.
            UI.WaitFor(() => !vm.IsContentBusy, "the player started");
            printed = Output.Printed(() => UI.Tap(PlayButton(playlists, "play_arrow.png")), "IMAGE");
            // When the image line appears, the only request made is for the custom media file: the
            // playlist's custom picture comes first and is fetched before any movie.
            Assert.Equal(new[] { "GET /MineVikWebServices/Aquarium/GetCustomMediaFile" }, printed.Where(l => l.Contains("/Media/") || l.Contains("CustomMedia")));
            Assert.EndsWith("retainer_care_sheet.png", printed.Single(l => l.StartsWith("IMAGE ")));
        }

        [Fact]
        public void A_playlist_shared_with_a_patient_is_stored_and_the_shared_set_plays_recording_what_she_viewed()
        {
            AquariumPage page = OpenAquarium(Anna);
            var vm = (AquariumViewModel)page.BindingContext;
            // Anna's existing shares load after the page appears, so the test waits for them
            // before reading the list.
            UI.WaitFor(() => vm.PatientHasSharedPresentations, "Anna's shared presentations");
            Assert.Equal(Strings.title_aquarium + " (Anna Berg)", UI.Run(() => page.Title));
            Assert.Equal(new[] { Brushing }, UI.Run(() => vm.PatientShareItemsSource.Select(i => i.Title)));

            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.aq_playlist_tab));
            UI.Tap(PlayButton(UI.Find<AquariumPlaylistPage>(page), "share_wht.png"));
            UI.Click(UI.WaitFind<ConfirmPopup>(page), Strings.yes);
            // Sharing the three-item default playlist gives three rows, not four: Brushing,
            // already shared, stays first and is not doubled, and Foods and Bands follow.
            UI.WaitFor(() => vm.PatientShareItemsSource.Count == 3 && !vm.IsContentBusy, "the playlist shared");
            Assert.Equal(new[] { Brushing, Foods, Bands }, UI.Run(() => vm.PatientShareItemsSource.Select(i => i.Title)));
            // The server's AquariumShared rows for Anna hold the same order as the list.
            Assert.Equal(new[] { Brushing, Foods, Bands }, Shared().Select(s => Title((string)s["PresentationID"])));

            // Played from the second on, as the patient sees it; the player records her viewing it.
            string[] printed = Output.Printed(() => UI.Execute(vm.SharedPresentationSelectedCommand, UI.Run(() => vm.PatientShareItemsSource[1])), "IMAGE");
            Assert.Contains(printed, l => l.StartsWith("GET /MineVikWebServices/Aquarium/Media/foods_to_avoid_with_braces_"));
            UI.WaitFor(() => Shared().Any(s => s["Viewed"] != null), "the viewing recorded");
            // Only the presentation actually played gets a "Viewed" value; the others stay null.
            Assert.Equal(new[] { Foods }, Shared().Where(s => s["Viewed"] != null).Select(s => Title((string)s["PresentationID"])));
        }

        [Fact]
        public void Shared_presentations_are_put_in_a_new_order_by_a_row_dragged_on_the_android_list()
        {
            AquariumPage page = OpenAquarium(Ben);
            var vm = (AquariumViewModel)page.BindingContext;
            // Ben's shares are loaded before sharing, so the count of 3 below comes from this
            // share alone.
            UI.WaitFor(() => vm.IsPatientSet && !vm.IsLoadingSharedPresentations, "Ben chosen");
            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.aq_playlist_tab));
            UI.Tap(PlayButton(UI.Find<AquariumPlaylistPage>(page), "share_wht.png"));
            UI.Click(UI.WaitFind<ConfirmPopup>(page), Strings.yes);
            UI.WaitFor(() => vm.PatientShareItemsSource.Count == 3 && !vm.IsContentBusy, "the playlist shared");

            // The patient tab, as the carousel holds it with the sharing licence; its edit button.
            var tab = UI.Run(() => new AquariumPatientPage { BindingContext = new AquariumPageItem { PageTitle = Strings.aq_patient_tab, PopupLayout = page.PopupLayout, VM = vm } });
            // Without the sharing licence the carousel has no patient tab, so one is built with
            // the same view model and popup layout and added by hand.
            UI.Run(() => UI.Find<global::MineVik.MineVik.CarouselView>(page).Children.Add(tab));
            UI.Tap(UI.Find<ImageButton>(tab, b => (b.Image as FileImageSource)?.File == "ic_mode_edit.png"));
            // In edit mode the list starts with Foods first; the drag below moves that row.
            Assert.Equal(new[] { Foods, Brushing, Bands }, UI.Run(() => vm.PatientShareItemsSource.Select(i => i.Title)));

            // The platform makes the list's renderer and lays its rows out; a long press picks up the
            // first row, a drag over the third moves it there, and lifting the finger drops it.
            var list = UI.Find<DragAndDropListView>(tab);
            // Counts ItemMoved events; the assert that it is 1 shows a single drop raises one
            // move, not one per row passed over.
            int dropped = 0;
            UI.Run(() =>
            {
                list.ItemMoved += (s, e) => dropped++;
                // The list is laid out at page size before its renderer is made, so the renderer's
                // rows have positions for GetChildAt and the touch points.
                list.Layout(new Rectangle(0, 0, App.PageWidth, App.PageHeight));
                var renderer = (ListViewRenderer)Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(list, Forms.Context);
                renderer.UpdateLayout();
                var rows = renderer.Control;
                var third = rows.GetChildAt(2);
                // The touch point is one pixel inside the third row's left edge, at its vertical
                // middle, so it lands on that row.
                float[] x = { third.Left + 1 }, y = { (third.Top + third.Bottom) / 2f };
                rows.PerformItemLongClick(0);
                rows.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, x, y));
                rows.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y));
            });
            // Foods, picked up from the top, now sits in the third row's place, and the two rows
            // it passed each move up one.
            Assert.Equal(new[] { Brushing, Bands, Foods }, UI.Run(() => vm.PatientShareItemsSource.Select(i => i.Title)));
            Assert.Equal(1, dropped);

            // Save: the server keeps the new order, and the list re-read from it (out of edit mode) shows it.
            UI.Click(tab, Strings.btn_save);
            // The save ends edit mode and re-reads the shares from the server; both flags are read
            // together through UI.Run.
            UI.WaitFor(() => UI.Run(() => !vm.IsInEditSharedMode && !vm.IsLoadingSharedPresentations), "the shared presentations re-read");
            Assert.Equal(new[] { Brushing, Bands, Foods }, Shared(Ben).Select(s => Title((string)s["PresentationID"])));
            Assert.Equal(new[] { Brushing, Bands, Foods }, UI.Run(() => vm.PatientShareItemsSource.Select(i => i.Title)));
        }

        [Fact]
        public void The_checks_on_input_a_search_with_no_match_a_blank_search_nothing_checked_and_media_the_server_lacks()
        {
            AquariumPage page = OpenAquarium();
            var media = UI.Find<AquariumFilterPage>(page);
            var search = UI.Find<BaseSearchBar>(media);
            // A search with no match empties the list rather than leaving it unchanged.
            UI.Run(() => { search.Text = "orthognathic"; ((ISearchBarController)search).OnSearchButtonPressed(); });
            Assert.Empty(Shown(media));
            // Text of only spaces counts as no search and brings all four back, though search was
            // not pressed again.
            UI.Run(() => search.Text = "  ");
            Assert.Equal(new[] { Brushing, Foods, Bands, Retainer }, Shown(media));

            // Nothing checked: nothing plays (the player starts once, for "play all").
            var playlists = UI.Find<AquariumPlaylistPage>(page);
            string[] printed = Output.Printed(() =>
            {
                UI.Tap(PlayButton(playlists, "play_arrow_check.png"));
                UI.Tap(PlayButton(playlists, "play_arrow.png"));
            }, "IMAGE");
            // Of the two taps, only "play all" starts the player, since nothing is checked;
            // Assert.Single fails if the activity line appears twice.
            Assert.Single(printed, "ACTIVITY AquariumPlayerActivity");

            // A presentation the server no longer has: the download fails and says so.
            List<JsonObject> presentations = _app.Store.Rows("AquariumPresentations");
            JsonObject removed;
            int at;
            // The row and its index are taken under the store lock so the finally block can put it
            // back in the same place.
            lock (_app.Store.Sync)
            {
                removed = presentations.Single(p => (string)p["Description"] == Bands);
                at = presentations.IndexOf(removed);
                presentations.Remove(removed);
            }
            try
            {
                // The media list was loaded before the removal, so Bands is still offered, and
                // selecting it makes the download fail.
                UI.Select<AquariumPresentationItem>(media, i => i.Title == Bands);
                var failed = UI.WaitFind<NotificationPopup>(page);
                Assert.Equal(Strings.download_failed, UI.Run(() => failed.Title));
            }
            finally
            {
                // Restores the row at its old index even when an assert fails, keeping the
                // four-title order for the other tests.
                lock (_app.Store.Sync) presentations.Insert(at, removed);
            }
        }

        // --- the way in, behind the licence ---

        AquariumPage OpenAquarium(string patient = null)
        {
            // The assert that follows proves neither Aquarium licence was granted, so the page is
            // reached by navigating to it rather than through a home card; a null patient opens it
            // without a patient.
            HomePage home = _app.ReachHome();
            Assert.False(UI.Run(() => Program.FeatureSupported(enumAppFeature.Aquarium) || Program.FeatureSupported(enumAppFeature.AquariumShare)));
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(AquariumPage), patient));
            AquariumPage page = UI.WaitForPage<AquariumPage>();
            var vm = (AquariumViewModel)page.BindingContext;
            // Waits until the presentations exist and the view model is no longer busy, so callers
            // can read the media list at once.
            UI.WaitFor(() => vm.FilterItemsSource != null && !vm.IsContentBusy, "the presentations");
            return page;
        }

        /// <summary>
        /// The rows are copied with ToList inside the lock, so the caller enumerates a snapshot
        /// after the lock is released.
        /// </summary>
        List<JsonObject> Shared(string patient = Anna)
        {
            lock (_app.Store.Sync)
                return _app.Store.Rows("AquariumShared").Where(s => (string)s["PatientID"] == patient).ToList();
        }

        /// <summary>
        /// Single throws unless exactly one presentation has this ID.
        /// </summary>
        string Title(string presentation)
        {
            lock (_app.Store.Sync)
                return (string)_app.Store.Rows("AquariumPresentations").Single(p => (string)p["ID"] == presentation)["Description"];
        }

        static string[] Rows(AquariumPlaylistPage playlists) => UI.Run(() =>
            UI.Find<ListView>(playlists).ItemsSource.Cast<AquariumPresentationItem>().Select(i => i.Title).ToArray());

        /// <summary>
        /// The play-all, play-checked and share buttons differ only in their image file, so that
        /// name picks the button.
        /// </summary>
        static ImageButton PlayButton(AquariumPlaylistPage playlists, string image) => UI.Find<ImageButton>(playlists, b => (b.Image as FileImageSource)?.File == image);

        /// <summary>Picks the library in the settings the media tab's nav bar icon opens.</summary>
        static void Library(AquariumPage page, string title)
        {
            // The settings icon belongs to the media tab's nav bar, so that tab is selected first.
            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.aq_main_tab));
            UI.Tap(UI.Find<ContentView>(page, v => v.Content is Image i && (i.Source as FileImageSource)?.File == "ic_settings_white.png"));
            var settings = UI.WaitForPage<AquariumSettingsPage>();
            // Selects the radio cell through the table's model, as a tap would; Single throws
            // unless exactly one cell has this title.
            UI.Run(() => ((ITableViewController)UI.Find<TableView>(settings)).Model.RowSelected(
                UI.Find<TableView>(settings).Root.SelectMany(s => s).OfType<AquariumSettingsRadioButtonCell>().Single(c => c.Title == title)));
            // Picking a library leads back to the Aquarium page; waiting for it keeps the next
            // step off the settings page.
            UI.WaitForPage<AquariumPage>();
        }

        /// <summary>The titles the media tab's list shows.</summary>
        static string[] Shown(AquariumFilterPage media) => UI.Run(() =>
            UI.Find<ListView>(media).ItemsSource.Cast<AquariumPresentationItem>().Select(i => i.Title).ToArray());

        /// <summary>Opens the drop-down (0 diagnosis, 1 treatment, on the media tab) and picks the option.</summary>
        static void Choose<TPopup>(AquariumPage page, int dropDown, string title) where TPopup : Element
        {
            // The drop-downs are counted in the filter card's tree order, where the diagnosis
            // comes before the treatment.
            UI.Tap(UI.Run(() => UI.Tree(UI.Find<AquariumFilterCard>(page)).OfType<DropDownButton>().ElementAt(dropDown)));
            Pick(page, UI.WaitFind<TPopup>(page), title);
        }

        static void Pick(AquariumPage page, Element popup, string title)
        {
            var list = UI.Find<RadioButtonListView>(popup);
            // First throws if no option has the title, so a misspelt option fails here.
            UI.Run(() => list.SelectedItem = list.ItemsSource.Cast<RadioButtonItem>().First(i => i.Title == title));
            // Waits for the popup to close, so the next tap does not land on it.
            UI.WaitFor(() => !page.PopupLayout.IsPopupActive, "the popup closed");
        }
    }
}
