/*
 * Exercises the treatment-card jobs through the app's real pages after a log-in by the shared
 * AppFixture, and checks the results against the fixture's server store and the Android views the
 * table renderer builds. It covers the card's entries per layout, the drawn table and its column
 * widths, the tooth chart, the last-visit popup, adding comment entries, capturing card photos and
 * signatures, and input checks. Most tests enter through OpenCard, which goes via the patient
 * profile. Entries renders the card model as text, while Rows and Widths walk the native views of
 * a renderer the test creates itself. Tests that reorder, empty or replace server tables do it
 * under the store's Sync lock and restore the same objects in finally, because the store is shared
 * across the collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Acr.XamForms.SignaturePad;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core.CareCalls;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.DataModel.Locations;
using MineVik.DataModel.TreatmentCard;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using MenuItem = MineVik.MineVik.Models.MenuItem;

namespace MineVik.Tests
{
    /// <summary>
    /// The treatment-card jobs, after a real log-in. The server grants no licence, so the profile's
    /// Treatment card row, the add-comment button, the last-visit button and the home cards for
    /// card images and signatures are hidden: each job starts from what the hidden row, button, card
    /// or menu item opens, tapped as the shown one would be.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class TreatmentCardJobTests
    {
        /// <summary>
        /// Anna is the patient ID and Alice the employee ID expected on the rows the server stores.
        /// </summary>
        const string Anna = "{A0000000-0000-0000-0000-000000000001}", Alice = "{E0000000-0000-0000-0000-000000000001}";
        readonly AppFixture _app;
        public TreatmentCardJobTests(AppFixture app) { _app = app; }

        /// <summary>
        /// Checks the default layout's entries with their field values, then switches to the
        /// Hygiene layout and checks its one entry.
        /// </summary>
        [Fact]
        public void The_card_shows_the_patients_entries_of_the_chosen_layout_with_their_field_values()
        {
            TreatmentCardPage page = OpenCard();
            Assert.Equal("Orthodontic Treatment", UI.Run(() => UI.Find<DropDownButton>(page).Text));
            // Entries are newest first and new comments from other tests land at the front, so
            // only the last three, the seeded ones, are compared. The comment entry has no field
            // values, which leaves a trailing space.
            Assert.Equal(new[]
            {
                At(-20, 15, 0) + " C Lost a bracket tie, called in ",
                At(-28, 9, 20) + " V Adjusted upper wire APP=Brackets upper WIRE=016 NiTi NOTE=Adjusted upper wire, good hygiene NEXT=4 weeks",
                At(-56, 9, 10) + " V Bonded lower arch APP=Brackets lower WIRE=014 NiTi CHART=Charted"
            }, Entries(page).TakeLast(3));

            UI.Tap(UI.Find<DropDownButton>(page));
            var popup = UI.WaitFind<ChooseTreatmentLayout>(page);
            UI.Select<ITreatmentCardLayout>(popup, l => l.Description == "Hygiene");
            UI.WaitFor(() => UI.Find<DropDownButton>(page).Text == "Hygiene" && !Vm(page).IsContentBusy, "the hygiene layout");
            Assert.Equal(new[] { At(-28, 9, 40) + " V Hygiene check PLQ=Light" }, Entries(page));
        }

        /// <summary>
        /// Draws the card's table through an Android renderer created for it, checks header and
        /// rows, opens a chart from its cell, then widens a column and switches layout.
        /// </summary>
        [Fact]
        public void The_cards_table_is_drawn_with_the_entries_of_the_chosen_layout_and_a_tooth_chart_cell_opens_the_chart()
        {
            TreatmentCardPage card = OpenCard();
            // The renderer is created directly from the TreatmentCardTable, and Rows and Widths
            // read the native views it builds.
            var table = UI.Run(() => Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(UI.Find<TreatmentCardTable>(card), Forms.Context));
            Assert.Equal("Date|Type|APP|WIRE|NOTE|CHART", Rows(table).First());
            // Each row lists date, type code and the layout's field columns, then the entry's text
            // last. The time uses the en-US "g" format that Shown produces.
            Assert.Equal(new[]
            {
                Shown(-20, 15, 0) + "|C|||||Lost a bracket tie, called in",
                Shown(-28, 9, 20) + "|V|Brackets upper|016 NiTi|Adjusted upper wire, good hygiene||Adjusted upper wire",
                Shown(-56, 9, 10) + "|V|Brackets lower|014 NiTi||Charted|Bonded lower arch"
            }, Rows(table).TakeLast(3));

            // The cell with text "Charted" belongs to the entry that has a chart; clicking it
            // opens the tooth chart page.
            UI.Run(() => Views(table.View).OfType<Android.Widget.TextView>().Single(c => c.Text == "Charted").PerformClick());
            ToothChartPage page = UI.WaitForPage<ToothChartPage>();
            UI.WaitFor(() => Bytes(((ToothChartViewModel)page.BindingContext).ViewImage), "the entry's tooth chart");
            UI.Run(() => page.Navigation.PopAsync());
            UI.WaitForPage<TreatmentCardPage>();

            // The gear, then Customize columns: the first column's (APP's) slider at 160 sets it
            // 200 wide. Back on the card, its cells take that width and WIRE's keep its field's 90.
            UI.Tap(UI.Run(() => (View)UI.Find<Image>(card, i => (i.Source as FileImageSource)?.File == "ic_settings_white.png").Parent));
            var settings = UI.WaitForPage<TreatmentCardSettingsPage>();
            UI.TapCell(settings, UI.Cell<SettingsCell>(settings, c => c.Title == Strings.btn_customize_columns));
            var editor = UI.WaitForPage<EditColumnWidthPage>();
            UI.Run(() => UI.Find<Slider>(editor).Value = 160);
            UI.Run(() => editor.Navigation.PopAsync());
            UI.Run(() => settings.Navigation.PopAsync());
            UI.WaitForPage<TreatmentCardPage>();
            // The expected widths are converted from device-independent units to pixels, because
            // LayoutParameters.Width is in pixels.
            int app = UI.Run(() => (int)Forms.Context.ToPixels(200)), wire = UI.Run(() => (int)Forms.Context.ToPixels(90));
            // Column 2 is APP, after Date and Type. Every one of its cells, the header's included,
            // must take the new width.
            UI.WaitFor(() => Widths(table, 2).All(w => w == app), "APP's cells drawn 200 wide");
            Assert.All(Widths(table, 3), w => Assert.Equal(wire, w));

            UI.Tap(UI.Find<DropDownButton>(card));
            UI.Select<ITreatmentCardLayout>(UI.WaitFind<ChooseTreatmentLayout>(card), l => l.Description == "Hygiene");
            // The Hygiene table has only Date and Type as headers, because none of its fields is a
            // grid column.
            UI.WaitFor(() => Rows(table).Last().EndsWith("|Hygiene check"), "the hygiene layout's table");
            Assert.Equal(new[] { "Date|Type", Shown(-28, 9, 40) + "|V|Hygiene check" }, Rows(table));
        }

        /// <summary>
        /// Builds the care-call page for a seeded open call and fills in the patient's layouts the
        /// way the licensed call loading would. It then checks that the last-visit popup lists the
        /// newest visit entry's fields.
        /// </summary>
        [Fact]
        public void The_last_visit_popup_of_a_care_call_lists_the_fields_of_the_patients_latest_visit()
        {
            HomePage home = _app.ReachHome();
            // Yesterday's open call, as the care-call list (last 90 days, all employees) has it.
            CareCallInfo call = UI.Run(() => global::MineVik.Data.CareCalls.DataFactory.GetCareCalls(Program.GetOcean(), DateTime.Today.AddDays(-90), DateTime.Today.AddDays(1),
                eCareCallStatus.Open, eRecType.Regular, Strings.op_all, null).Single(c => c.RecID == Anna));
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(CareCallsSelectionPage), call));
            CareCallsSelectionPage page = UI.WaitForPage<CareCallsSelectionPage>();
            var vm = (CareCallsSelectionViewModel)page.BindingContext;
            // The hidden treatment-card button confirms the licence is absent, so the layouts must
            // be loaded by hand.
            Assert.False(UI.Run(() => UI.Find<Button>(page, b => b.Text == Strings.btn_treament_card).IsVisible));

            // What the TreatmentCardLastVisit licence adds to the call's loading: the patient's
            // layouts, handed to the view model's own callback.
            var loaded = (OceanAsyncCallback<List<ITreatmentCardLayout>>)Delegate.CreateDelegate(typeof(OceanAsyncCallback<List<ITreatmentCardLayout>>), vm, "LoadLayoutsCallback");
            UI.Run(() => global::MineVik.Data.TreatmentCard.DataFactory.GetTreatmentCardLayoutsAsync(Program.GetOcean(), vm.PatientID, loaded));
            UI.Run(() => UI.Find<Button>(page, b => b.Text == Strings.btn_last_visit).SendClicked());
            var popup = UI.WaitFind<LastVisitPopup>(page);
            UI.WaitFor(() => UI.Texts(popup).Count > 1, "the last visit's rows");
            // The popup's title comes first, then code and value pairs. They match the seeded
            // visit at day -28, not the newer comment at day -20.
            Assert.Equal(new[] { Strings.btn_last_visit, "APP", "Brackets upper", "WIRE", "016 NiTi", "NOTE", "Adjusted upper wire, good hygiene", "NEXT", "4 weeks" }, UI.Texts(popup));
        }

        /// <summary>
        /// Adds a comment whose APP lookup is "Expander", saves it, and checks the card and the
        /// stored TxCardEntries row.
        /// </summary>
        [Fact]
        public void A_comment_entry_with_a_lookup_value_is_saved_on_the_server_and_shown_on_the_card()
        {
            TreatmentCardPage card = OpenCard();
            CommentTreatmentCardPage page = AddComment(card);
            UI.Tap(UI.Find<DropDownButton>(page, b => b.Text == Strings.btn_select));
            var lookup = UI.WaitFind<TemplateRadioButtonListPopup>(page);
            UI.Select<global::MineVik.MobileShared.RadioButtonItem>(lookup, i => i.Title == "Expander");
            UI.Run(() => UI.Find<BorderedEditor>(page).Text = "Expander turned twice");
            UI.Click(page, Strings.btn_save);

            UI.WaitForPage<TreatmentCardPage>();
            UI.WaitFor(() => Entries(card).Any(e => e.Contains("Expander turned twice")), "the comment on the card");
            // The new entry comes first. Substring drops its time, whose sortable form always has
            // the length of At's output (19 characters). The two lookups left unset are still
            // listed, with empty values.
            Assert.Equal(" C Expander turned twice APP=Expander WIRE= ELAS=", Entries(card).First().Substring(At(0, 0, 0).Length));
            // The newest stored row is taken as the one just saved.
            JsonObject stored = _app.Store.Rows("TxCardEntries").Last();
            Assert.Equal(new[] { Anna, Alice, "C" }, new[] { (string)stored["PatientID"], (string)stored["EmployeeID"], (string)stored["EntryType"] });
        }

        /// <summary>
        /// Opens the tooth chart of the card's last entry, the oldest seeded visit and the one
        /// carrying a chart. It checks the server-drawn image and then a redraw for the Primary
        /// view.
        /// </summary>
        [Fact]
        public void An_entrys_tooth_chart_is_drawn_by_the_server_and_redrawn_for_a_chosen_chart_view()
        {
            TreatmentCardPage card = OpenCard();
            string entry = UI.Run(() => Vm(card).TreatmentCardEntries.Last().ID);
            UI.Run(() => UI.Find<TreatmentCardTable>(card).OnToothChartTapped(entry));
            ToothChartPage page = UI.WaitForPage<ToothChartPage>();
            var vm = (ToothChartViewModel)page.BindingContext;
            byte[] chart = UI.WaitFor(() => Bytes(vm.ViewImage), "the tooth chart");
            // The decoded server image must be 64 by 32 pixels.
            using (SKBitmap bitmap = SKBitmap.Decode(chart))
                Assert.Equal((64, 32), (bitmap.Width, bitmap.Height));

            // A view chosen from the list the ToothChartViewList licence shows.
            ToothChartView primary = UI.Run(() => global::MineVik.Data.TreatmentCard.DataFactory.GetToothChartViews(Program.GetOcean()).First(v => v.Name == "Primary"));
            // The view is fetched from the data layer, because the licensed list that would show
            // it is absent, and passed to the command as the selected item.
            UI.Execute(vm.ToothChartViewImageSelectedCommand, primary);
            // Returns the bytes only once they differ from the first chart, so the wait ends on
            // the redrawn image.
            UI.WaitFor(() => Bytes(vm.ViewImage) is byte[] b && !b.SequenceEqual(chart) ? b : null, "the primary chart");
            Assert.Equal("Primary", UI.Run(() => vm.ViewName));
        }

        /// <summary>
        /// Writes a blue JPEG into the directory named by ANDROID_CAMERA_DIR, opens photo capture
        /// from the menu for the Westside Office location, and checks the one image row it uploads.
        /// </summary>
        [Fact]
        public void A_card_photo_is_uploaded_for_the_chosen_location_and_the_camera_reopens_until_cancelled()
        {
            _app.ReachHome();
            Camera.Clear();
            using (var bitmap = new SKBitmap(400, 300))
            {
                bitmap.Erase(SKColors.Blue);
                File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("ANDROID_CAMERA_DIR"), "card.jpg"), bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            // Counting existing rows first lets Skip(before).Single require exactly one new image
            // from this capture.
            int before = _app.Store.Rows("TxCardImages").Count;

            UI.Run(() => HamburgerMenu.mdp.NavigateTo(new MenuItem { TargetType = typeof(TreatmentCardImageCapturePage) }));
            var page = UI.WaitForPage<TreatmentCardImageCapturePage>();
            UI.Select<Location>(UI.WaitFind<ChooseLocationPopup>(page), l => l.Name == "Westside Office");
            // Capture reopens the camera after each upload; the return to the home page shows the
            // camera was cancelled.
            UI.WaitFor(() => UI.Current is HomePage, "the home page after the camera was cancelled");

            JsonObject stored = _app.Store.Rows("TxCardImages").Skip(before).Single();
            Assert.Equal(new[] { "{C0000000-0000-0000-0000-000000000002}", Alice }, new[] { (string)stored["LocationID"], (string)stored["EmployeeID"] });
            using SKBitmap photo = SKBitmap.Decode(stored["Bytes"].GetValue<byte[]>());
            SKColor middle = photo.GetPixel(photo.Width / 2, photo.Height / 2);
            // JPEG is lossy, so the middle pixel is checked against loose thresholds for blue, not
            // for an exact colour.
            Assert.True(middle.Blue > 200 && middle.Red < 50 && middle.Green < 50, middle.ToString());
        }

        /// <summary>
        /// Draws two strokes on the signature pad, checks the stored 600 by 250 image, then makes
        /// the upload fail by removing the table and expects the failure toast.
        /// </summary>
        [Fact]
        public void A_signature_drawn_on_the_pad_is_uploaded_on_a_white_600_by_250_canvas_and_a_failed_upload_is_told()
        {
            HomePage home = _app.ReachHome();
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(CaptureSignaturePage)));
            var page = UI.WaitForPage<CaptureSignaturePage>();
            int before = _app.Store.Rows("Signatures").Count;
            // DrawPoint.Empty splits the points into a horizontal stroke from (20,40) to (200,40)
            // and a vertical one from (100,10) to (100,80).
            UI.Run(() => UI.Find<SignaturePadView>(page).LoadDrawPoints(new[] { new DrawPoint(20, 40), new DrawPoint(200, 40), DrawPoint.Empty, new DrawPoint(100, 10), new DrawPoint(100, 80) }));
            UI.Click(page, Strings.btn_submit);
            UI.WaitFor(() => _app.Store.Rows("Signatures").Count > before && !((CaptureSignatureViewModel)page.BindingContext).IsContentBusy, "the signature saved");

            JsonObject stored = _app.Store.Rows("Signatures").Last();
            Assert.Equal(Alice, (string)stored["EmployeeID"]);
            using SKBitmap signature = SKBitmap.Decode(stored["Bytes"].GetValue<byte[]>());
            Assert.Equal((600, 250), (signature.Width, signature.Height));
            // A red value under 100 counts as ink. (150,40) lies on the horizontal stroke and
            // (100,70) on the vertical one, while (150,70) and (500,200) lie away from both on the
            // white canvas.
            Assert.Equal(new[] { true, true, false, false }, new[] { (150, 40), (100, 70), (150, 70), (500, 200) }.Select(p => signature.GetPixel(p.Item1, p.Item2).Red < 100));

            // An upload the server cannot store (its table is gone for the while) is told.
            List<JsonObject> signatures;
            lock (_app.Store.Sync)
            {
                signatures = _app.Store.Rows("Signatures");
                // The list is kept and the table entry set to null, so the same list object is put
                // back in finally.
                _app.Store.Tables["Signatures"] = null;
            }
            try
            {
                UI.Click(page, Strings.btn_submit);
                UI.WaitForToast(page, Strings.label_upload_failed);
            }
            finally
            {
                lock (_app.Store.Sync) _app.Store.Tables["Signatures"] = signatures;
            }
        }

        /// <summary>
        /// An empty comment shows an error, stays on the page and adds no row, and a chart for an
        /// entry ID the server lacks leaves ViewImage null.
        /// </summary>
        [Fact]
        public void The_checks_on_input_an_empty_comment_is_not_saved_and_an_unknown_entry_has_no_tooth_chart()
        {
            TreatmentCardPage card = OpenCard();
            int before = _app.Store.Rows("TxCardEntries").Count;
            CommentTreatmentCardPage page = AddComment(card);
            UI.Click(page, Strings.btn_save);
            UI.WaitForToast(page, Strings.textb_comment_error);
            Assert.Same(page, UI.Current);
            Assert.Equal(before, _app.Store.Rows("TxCardEntries").Count);
            UI.Click(page, Strings.btn_cancel);
            UI.WaitForPage<TreatmentCardPage>();

            // The ID matches no seeded entry, so the chart page ends its load with no image.
            UI.Run(() => UI.Find<TreatmentCardTable>(card).OnToothChartTapped("{3E000000-0000-0000-0000-0000000000FF}"));
            var vm = (ToothChartViewModel)UI.WaitForPage<ToothChartPage>().BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "the chart loaded");
            Assert.Null(UI.Run(() => vm.ViewImage));
        }

        /// <summary>
        /// Swaps the layouts' order so Hygiene loads first, then checks its entries and walks the
        /// column editor and clear-cache settings with a layout that has no grid columns.
        /// </summary>
        [Fact]
        public void A_first_layout_with_no_width_editable_column_loads_its_entries_and_its_settings_work()
        {
            // Hygiene listed first: none of its fields is shown in the grid.
            JsonObject[] layouts;
            lock (_app.Store.Sync)
            {
                layouts = _app.Store.Rows("TxCardLayouts").ToArray();
                foreach (JsonObject layout in layouts)
                    layout["ptclIndex"] = 3 - (int)layout["ptclIndex"];
            }
            try
            {
                TreatmentCardPage card = OpenCard();
                Assert.Equal("Hygiene", UI.Run(() => UI.Find<DropDownButton>(card).Text));
                Assert.Equal(new[] { At(-28, 9, 40) + " V Hygiene check PLQ=Light" }, Entries(card));

                // The gear: the column editor opens and its slider moves, then the cache is cleared.
                UI.Tap(UI.Run(() => (View)UI.Find<Image>(card, i => (i.Source as FileImageSource)?.File == "ic_settings_white.png").Parent));
                var settings = UI.WaitForPage<TreatmentCardSettingsPage>();
                UI.TapCell(settings, UI.Cell<SettingsCell>(settings, c => c.Title == Strings.btn_customize_columns));
                var editor = UI.WaitForPage<EditColumnWidthPage>();
                // With no grid columns in Hygiene the editor has no column items, yet its slider
                // can still be moved.
                Assert.Empty(UI.Run(() => Vm(card).ColumnItemsSource));
                UI.Run(() => UI.Find<Slider>(editor).Value = 160);
                UI.Run(() => editor.Navigation.PopAsync());
                UI.WaitForPage<TreatmentCardSettingsPage>();
                UI.TapCell(settings, UI.Cell<SettingsCell>(settings, c => c.Title == Strings.btn_clear_cache));
                UI.Click(UI.WaitFind<ConfirmPopup>(settings), global::MineVik.MobileShared.Resources.Strings.ok);
                // Waiting for the confirmation to close keeps the pop back to the card from racing
                // the cache clearing.
                UI.WaitFor(() => UI.Find<ConfirmPopup>(settings) == null, "the confirmation closed");
                UI.Run(() => settings.Navigation.PopAsync());
                UI.WaitForPage<TreatmentCardPage>();
            }
            finally
            {
                lock (_app.Store.Sync)
                    foreach (JsonObject layout in layouts)
                        layout["ptclIndex"] = 3 - (int)layout["ptclIndex"];
            }
        }

        /// <summary>
        /// Moves the Notes text field ahead of the three lookup fields. It checks that the Elastics
        /// lookup still gets its drop-down and that its value is saved with the comment.
        /// </summary>
        [Fact]
        public void Lookup_fields_after_a_text_field_get_their_drop_down_and_their_value_is_saved()
        {
            // The layout's Notes field (text) moved ahead of its three lookup fields.
            JsonObject note;
            int at;
            lock (_app.Store.Sync)
            {
                List<JsonObject> fields = _app.Store.Rows("TxCardFields");
                note = fields.Single(f => (string)f["ID"] == "{3F000000-0000-0000-0000-000000000004}");
                // The original index is kept so finally can put the field back exactly where it
                // was.
                at = fields.IndexOf(note);
                fields.Remove(note);
                fields.Insert(0, note);
            }
            try
            {
                TreatmentCardPage card = OpenCard();
                CommentTreatmentCardPage page = AddComment(card);
                // The Elastics drop-down is the one inside the same parent as the "Elastics:"
                // label.
                UI.Tap(UI.Run(() => UI.Find<DropDownButton>((Element)UI.Find<Label>(page, l => l.Text == "Elastics:").Parent)));
                UI.Select<global::MineVik.MobileShared.RadioButtonItem>(UI.WaitFind<TemplateRadioButtonListPopup>(page), i => i.Title == "Class II");
                UI.Run(() => UI.Find<BorderedEditor>(page).Text = "Elastics started");
                UI.Click(page, Strings.btn_save);

                UI.WaitForPage<TreatmentCardPage>();
                UI.WaitFor(() => Entries(card).Any(e => e.Contains("Elastics started")), "the comment on the card");
                Assert.Equal(" C Elastics started APP= WIRE= ELAS=Class II", Entries(card).First(e => e.Contains("Elastics started")).Substring(At(0, 0, 0).Length));
            }
            finally
            {
                lock (_app.Store.Sync)
                {
                    List<JsonObject> fields = _app.Store.Rows("TxCardFields");
                    fields.Remove(note);
                    fields.Insert(at, note);
                }
            }
        }

        /// <summary>
        /// Switching the column editor's layout must announce ColumnItemsSource and leave
        /// ItemsSource, the layout list itself, unannounced.
        /// </summary>
        [Fact]
        public void Switching_the_width_editors_layout_announces_its_new_column_list()
        {
            TreatmentCardPage card = OpenCard();
            TreatmentCardViewModel vm = Vm(card);
            var changed = new List<string>();
            // Records every property name the view model raises from here on.
            UI.Run(() => vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName));
            UI.Execute(vm.EditColumnChangeLayoutCommand, UI.Run(() => vm.ItemsSource.Single(l => l.Description == "Hygiene")));
            Assert.Contains("ColumnItemsSource", changed);
            Assert.DoesNotContain("ItemsSource", changed);
        }

        // --- the way in: the patient's profile, then its Treatment card row ---

        TreatmentCardPage OpenCard()
        {
            // Waits for the profile's mugshot name so the profile is loaded before the Treatment
            // card row is tapped through its label's parent.
            PatientProfilePage profile = _app.OpenPatientProfile("Berg, Anna");
            UI.WaitFor(() => ((PatientProfileViewModel)profile.BindingContext).ProfileMugshot?.Name != null, "the profile filled in");
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(UI.Find<PatientOptionsCard>(profile), l => l.Text == Strings.op_treatment_card).Parent));
            TreatmentCardPage page = UI.WaitForPage<TreatmentCardPage>();
            // The card is ready once loading is over and it holds at least one entry.
            UI.WaitFor(() => !Vm(page).IsContentBusy && Vm(page).TreatmentCardEntries.Count > 0, "the card's entries");
            return page;
        }

        /// <summary>The comment page the card's add-comment button opens (once the lookups are in).</summary>
        static CommentTreatmentCardPage AddComment(TreatmentCardPage card)
        {
            // Waits for all three lookup fields, because the comment page builds its drop-downs
            // from them.
            UI.WaitFor(() => Vm(card).LookUpItems.Count == 3, "the lookup fields");
            // SendClicked works even though the add-comment button is hidden.
            UI.Run(() => UI.Find<ExtendedButton>(card, b => b.Text == Strings.title_add_comment).SendClicked());
            return UI.WaitForPage<CommentTreatmentCardPage>();
        }

        /// <summary>
        /// Casts the page's BindingContext, so it assumes a TreatmentCardPage bound to its own view
        /// model.
        /// </summary>
        static TreatmentCardViewModel Vm(TreatmentCardPage page) => (TreatmentCardViewModel)page.BindingContext;

        /// <summary>What the card's table holds, entry by entry: time, type code, text and the field values by column code.</summary>
        static string[] Entries(TreatmentCardPage page) => UI.Run(() =>
        {
            var table = UI.Find<TreatmentCardTable>(page);
            // Each entry becomes its sortable time, type code, text, then Code=ValueText for the
            // layout fields the entry has values for, in layout order. A field the entry lacks is
            // left out.
            return table.TreatmentCardEntries.Select(e => $"{e.DateTime:s} {e.EntryTypeCode} {e.Text} " + string.Join(" ",
                table.TreatmentCardLayout.Fields.Where(f => e.Fields.ContainsKey(f.ID)).Select(f => f.Code + "=" + e.Fields[f.ID].ValueText))).ToArray();
        });

        /// <summary>What the table's renderer draws, row by row: the texts of its cells.</summary>
        static string[] Rows(IVisualElementRenderer table) => UI.Run(() =>
            TableRows(table).Select(r => string.Join("|", Views(r).OfType<Android.Widget.TextView>().Select(c => c.Text))).ToArray());

        /// <summary>The widths of a column's cells, the header's first, as the renderer lays them out.</summary>
        static int[] Widths(IVisualElementRenderer table, int column) => UI.Run(() =>
            TableRows(table).Select(r => r.GetChildAt(column).LayoutParameters.Width).ToArray());

        /// <summary>
        /// Row layouts are the LinearLayouts whose first child is a TextView; this takes the header
        /// row as well as the entry rows.
        /// </summary>
        static IEnumerable<Android.Widget.LinearLayout> TableRows(IVisualElementRenderer table) =>
            Views(table.View).OfType<Android.Widget.LinearLayout>().Where(r => r.GetChildAt(0) is Android.Widget.TextView);

        /// <summary>
        /// Lists the view and all its descendants depth first, parents before their children, which
        /// keeps cells in drawing order.
        /// </summary>
        static IEnumerable<Android.Views.View> Views(Android.Views.View view) => new[] { view }.Concat(view is Android.Views.ViewGroup group
            ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views(group.GetChildAt(i))) : Enumerable.Empty<Android.Views.View>());

        /// <summary>A seeded entry's time as the server formats it.</summary>
        static string Shown(int day, int hour, int minute) => DateTime.Today.AddDays(day).AddHours(hour).AddMinutes(minute).ToString("g", CultureInfo.GetCultureInfo("en-US"));

        /// <summary>
        /// The sortable "s" format, the same one Entries uses, so entry texts can be compared with
        /// it or cut after its fixed length.
        /// </summary>
        static string At(int day, int hour, int minute) => $"{DateTime.Today.AddDays(day).AddHours(hour).AddMinutes(minute):s}";

        /// <summary>
        /// Reads a stream image's bytes, or returns null for any other source so a WaitFor on it
        /// keeps waiting.
        /// </summary>
        static byte[] Bytes(ImageSource source)
        {
            if (source is not StreamImageSource stream)
                return null;
            using var copy = new MemoryStream();
            // Blocks on the image's stream task and copies all of it into memory.
            stream.Stream(System.Threading.CancellationToken.None).Result.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
