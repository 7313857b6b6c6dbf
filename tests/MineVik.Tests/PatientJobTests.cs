/*
 * End-to-end tests of the patient screens, run against a shared app fixture after a log-in. Each
 * test reaches a page through the private helpers: OpenProfile opens Anna Berg's profile and waits
 * for its data, OpenOption taps a row of the profile's options card and waits for the page it
 * pushes, and OpenBillingParty goes one step further through the relationships list. Assertions
 * read view-model state, the labels a user would actually see, or the fixture's data store. Cell
 * and Row rebuild a list cell from the list's own template, and Shown judges visibility by walking
 * up the parent chain. Printed captures console output while device actions run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The patient jobs, after a real log-in. The server grants no licence, so the home page has no
    /// Patients card: each job starts from the SearchPatientsPage that card pushes, and a profile
    /// option the licence hides is tapped as the shown row would be.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PatientJobTests
    {
        /// <summary>
        /// An xUnit collection fixture: one instance is shared by every test in the AppCollection
        /// collection, so these tests see the same running app and store.
        /// </summary>
        readonly AppFixture _app;
        public PatientJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void Searching_by_name_lists_the_matching_patients_with_their_birth_dates()
        {
            SearchPatientsPage page = _app.Search<SearchPatientsPage>("berg");
            ListView list = UI.Find<ListView>(page);
            var vm = (PatientSearchViewModel)page.BindingContext;
            // Only the two Berg patients match "berg", and they are listed in this order.
            Assert.Equal(new[] { "Berg, Anna", "Berg, Ben" }, UI.Run(() => vm.ItemsSource.Select(i => i.IndexName).ToArray()));
            // The first cell shows the name and then the birth date in the current culture's short
            // date format ("d"). The expected text is built the same way, so it holds in any
            // locale.
            Assert.Equal(new[] { "Berg, Anna", "DOB: " + new DateTime(2011, 4, 12).ToString("d") }, Row(list, UI.Run(() => vm.ItemsSource[0])));
        }

        [Fact]
        public void The_checks_on_input_empty_search_nothing_found_and_a_comment_without_a_type()
        {
            SearchPatientsPage page = _app.Search<SearchPatientsPage>("zzz");
            var vm = (PatientSearchViewModel)page.BindingContext;
            // With no match, the no-results text is the only visible label on the page, and the
            // list itself is hidden.
            Assert.Equal(new[] { Strings.no_results }, UI.Run(() => UI.Tree(page).OfType<Label>().Where(Shown).Select(l => l.Text).ToArray()));
            Assert.False(UI.Run(() => Shown(UI.Find<ListView>(page))));

            // A blank search is not sent; clearing the box brings back the recent patients.
            var bar = UI.Find<BaseSearchBar>(page);
            // Two spaces count as a blank search.
            UI.Run(() => { bar.Text = "  "; bar.OnSearchButtonPressed(); });
            // Waits for the app's work queue to drain rather than for a view-model flag, so the
            // check below sees the settled list.
            UI.WaitFor(() => !global::MineVik.Utility.ThreadPool.QueueRunning(), "the app idle");
            // Every shown item is a history entry, meaning the recent patients, and the result
            // flags agree with that.
            Assert.True(UI.Run(() => vm.HasResults && !vm.NoResults && vm.ItemsSource.All(i => i.IsHistory)));

            // A comment needs a type before it is saved.
            PatientCommentsPage comments = OpenOption<PatientCommentsPage>(OpenProfile(), Strings.lbl_comments);
            EditPatientCommentPage edit = AddComment(comments);
            UI.Run(() => UI.Find<Editor>(edit).Text = "No type");
            // Saving with no type picked leaves the editor on top and raises the type-required
            // toast.
            UI.Tap(Icon(edit, "save_icon_new.png"));
            UI.WaitForToast(edit, Strings.tm_pat_comment_type_req);
            Assert.Same(edit, UI.Current);
        }

        [Fact]
        public void A_patients_profile_shows_the_servers_demographics_status_and_contact_info()
        {
            PatientProfilePage page = OpenProfile();
            var vm = (PatientProfileViewModel)page.BindingContext;
            List<string> shown = ShownTexts(page);
            // The leading space in " Anna (Anna) Berg" is part of the expected label text.
            foreach (string text in new[] { " Anna (Anna) Berg", new DateTime(2011, 4, 12).ToString("d"), "1001", "anna.berg@mail.example", "555-0310", "555-0300" })
                Assert.Contains(text, shown);
            // The address label can continue past the city line, so only its start is compared.
            Assert.Contains(shown, t => t.StartsWith("7 Pine Lane\nSpringfield, IL 62702"));
            Assert.Equal("Active Treatment", UI.Run(() => vm.Status));
        }

        [Fact]
        public void The_appointments_page_lists_the_patients_appointments_and_sorts_them_by_date()
        {
            AppointmentsPage page = OpenOption<AppointmentsPage>(OpenProfile(), Strings.op_appointments);
            var vm = (AppointmentsViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "appointments");
            // TotalApps is the label text with the count appended.
            Assert.Equal(Strings.total_appts + "2", UI.Run(() => vm.TotalApps));
            // Before any sorting, the completed appointment comes first.
            Assert.Equal(new[] { "Completed", "Scheduled" }, UI.Run(() => vm.AppointmentList.Select(a => a.Status).ToArray()));
            Assert.Equal(new[] { "ADJ", "30", "Dr. Smith", "John Doe" }, UI.Run(() => new[] { vm.AppointmentList[1].Type, vm.AppointmentList[1].Mins, vm.AppointmentList[1].Orthodontist, vm.AppointmentList[1].Assistant }));

            Label date = UI.Find<Label>(page, l => l.Text == Strings.date_time);
            // Two taps on the Date/Time header are needed before the scheduled appointment leads.
            // The test waits for that order instead of asserting after each tap.
            UI.Tap(date);
            UI.Tap(date);
            UI.WaitFor(() => vm.AppointmentList.Count == 2 && vm.AppointmentList[0].Status == "Scheduled", "newest first");
        }

        [Fact]
        public void Billing_parties_and_relationships_are_grouped_with_what_each_person_is_to_the_patient()
        {
            BillingPartiesAndRelsPage page = OpenOption<BillingPartiesAndRelsPage>(OpenProfile(), Strings.op_bill_part_and_rels);
            var vm = (BillingPartiesAndRelsViewModel)page.BindingContext;
            UI.WaitFor(() => vm.ItemsSource.Count == 2, "both groups");
            // Each entry is the group key followed by the cell's two visible labels, shown as
            // "name (relationship)". Mark Berg is the only billing party, and the other two people
            // fall under the other group.
            Assert.Equal(new[] { Strings.lh_billing_parties + ": Mark Berg (Father)", Strings.lh_other + ": Ben Berg (Brother)", Strings.lh_other + ": Nora Quinn (Grandmother)" },
                UI.Run(() => vm.ItemsSource.SelectMany(g => g.Select(i => g.Key + ": " + string.Join(" (", Row(UI.Find<ListView>(page), i)) + ")")).ToArray()));

            // A row opens that person's profile.
            UI.Run(() => UI.Find<ListView>(page).SelectedItem = vm.ItemsSource[1][1]);
            // Group 1, item 1 is Nora Quinn, and selecting her opens a non-patient profile
            // carrying her entity ID.
            Assert.Equal("{90000000-0000-0000-0000-000000000001}", UI.WaitForPage<NonPatientProfilePage>().EntityID);
        }

        [Fact]
        public void The_balance_summary_shows_the_patients_balance_and_the_billing_partys_account_on_its_card_and_page()
        {
            PatientProfilePage profile = OpenProfile();
            // Balance rows pass through Amount, so currency text is compared as plain numbers and
            // the columns are joined with "|".
            Assert.Equal(new[] { "Anna Berg|120|300|420" }, Balances(OpenOption<BalanceSummaryPage>(profile, Strings.op_patient_balance_summary)));

            // Pops the balance summary, leaving the patient profile on top.
            UI.Run(() => profile.Navigation.PopAsync());
            BillingPartyProfilePage bp = OpenBillingParty(UI.WaitForPage<PatientProfilePage>());
            var card = UI.WaitFind<BillingPartyBalanceSummaryCard>(bp);
            var bvm = (BillingPartyProfileViewModel)bp.BindingContext;
            // Returns null until AccountBalance is filled in, so WaitFor retries and reads all
            // four figures only once the card has loaded.
            Assert.Equal(new[] { "120", "80", "40", "2320" }, UI.WaitFor(() => string.IsNullOrWhiteSpace(bvm.AccountBalance) ? null
                : new[] { bvm.TotalDue, bvm.TotalCurDue, bvm.TotalPastDue, bvm.AccountBalance }.Select(Amount).ToArray(), "the card's figures"));
            // The card's tappable part is the stack layout that carries a gesture recognizer.
            UI.Tap(UI.Find<StackLayout>(card, s => s.GestureRecognizers.Count > 0));
            // In every row the last figure is the sum of the two before it, for example 80 + 300 =
            // 380 and 2320 + 900 = 3220.
            Assert.Equal(new[] { "Total Due|120|300|420", "Current w/ Credits|80|300|380", "Total Past Due|40|0|40", "Account Balance|2320|900|3220" },
                Balances(UI.WaitForPage<BalanceSummaryPage>()));
        }

        [Fact]
        public void Comments_are_listed_added_edited_and_deleted_on_the_server()
        {
            PatientCommentsPage page = OpenOption<PatientCommentsPage>(OpenProfile(), Strings.lbl_comments);
            var vm = (PatientCommentsViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "comments");
            // Comments sorts its strings, so this order is alphabetical by type and not the list
            // order. The last field is IsEditable.
            Assert.Equal(new[] { "Financial|Payment plan agreed: monthly.|False", "Scheduling|Prefers appointments after school.|True" }, Comments(vm));

            EditPatientCommentPage edit = AddComment(page);
            // The type drop-down is found by its placeholder text, which it shows until a type is
            // picked.
            UI.Tap(UI.Find<DropDownButton>(edit, b => b.Text == Strings.drop_down_select_one));
            Pick(edit, "General");
            UI.Run(() => UI.Find<Editor>(edit).Text = "Call before visits.");
            UI.Tap(Icon(edit, "save_icon_new.png"));
            UI.WaitForPage<PatientCommentsPage>();
            // Saving returns to the list, which refills asynchronously, so the test waits for the
            // new text to appear.
            UI.WaitFor(() => vm.ItemsSource.Any(c => c.Comment == "Call before visits."), "the new comment");

            edit = EditComment(page, "Call before visits.");
            UI.Run(() => UI.Find<Editor>(edit).Text = "Call the father before visits.");
            UI.Tap(Icon(edit, "save_icon_new.png"));
            UI.WaitForPage<PatientCommentsPage>();
            UI.WaitFor(() => vm.ItemsSource.Any(c => c.Comment == "Call the father before visits." && c.CommentType == "General"), "the edited comment");
            // The edit replaced the comment in place: there are still three comments, and the type
            // stays General.
            Assert.Equal(3, UI.Run(() => vm.ItemsSource.Count));

            edit = EditComment(page, "Call the father before visits.");
            UI.Tap(Icon(edit, "delete_icon.png"));
            // Deleting asks for confirmation. Its OK text comes from the shared resources, not the
            // app's own.
            UI.Click(UI.WaitFind<ConfirmPopup>(edit), global::MineVik.MobileShared.Resources.Strings.ok);
            UI.WaitForPage<PatientCommentsPage>();
            UI.WaitFor(() => vm.ItemsSource.Count == 2 && !vm.IsContentBusy, "the comment gone");
            // Reads the store directly, so the deletion is known to have reached the server data
            // and not just the list.
            Assert.DoesNotContain(_app.Store.Rows("PatientComments"), r => ((string)r["PcText"]).StartsWith("Call"));
        }

        [Fact]
        public void Professionals_and_referrals_are_grouped_by_how_each_is_linked_to_the_patient()
        {
            ProfsAndRefsPage page = OpenOption<ProfsAndRefsPage>(OpenProfile(), Strings.op_prof_and_refs);
            var vm = (ProfessionalsAndReferralsViewModel)page.BindingContext;
            // The same dentist appears in two groups. David Diaz has an empty description, hence
            // "()".
            UI.WaitFor(() => vm.ItemsSource.Count == 4, "four groups");
            Assert.Equal(new[]
            {
                Strings.lh_professionals + ": Dr. Grace Hill (General Dentist)", Strings.lh_referred_by + ": Dr. Grace Hill (General Dentist)",
                Strings.lh_we_referred + ": Dr. Ivan Jones (Oral Surgeon)", Strings.lh_referred_to_us + ": David Diaz ()"
            }, UI.Run(() => vm.ItemsSource.SelectMany(g => g.Select(i => g.Key + ": " + i.Name + " (" + i.Description + ")")).ToArray()));
        }

        [Fact]
        public void Calling_texting_and_emailing_from_the_profile_hand_the_number_or_address_to_the_device()
        {
            PatientProfilePage page = OpenProfile();
            ContactButtons buttons = UI.Find<ContactButtons>(page);
            // The buttons are taken in tree order. As the assertions show, the first emails, the
            // second texts and the third dials.
            ExtendedButton[] b = UI.Run(() => UI.Tree(buttons).OfType<ExtendedButton>().ToArray());
            // All three clicks run inside Printed, so the intents written to the console are
            // captured together.
            string printed = Printed(() => { UI.Click(b[0]); UI.Click(b[1]); UI.Click(b[2]); });
            Assert.Contains("INTENT android.intent.action.VIEW mailto:anna.berg@mail.example", printed);
            Assert.Contains("INTENT android.intent.action.SENDTO smsto:555-0310", printed);
            Assert.Contains("INTENT android.intent.action.DIAL tel:555-0310", printed);
        }

        [Fact]
        public void A_photo_taken_on_a_billing_partys_profile_is_saved_as_the_default_and_shown_for_that_person()
        {
            PatientProfilePage profile = OpenProfile();
            BillingPartyProfilePage bp = OpenBillingParty(profile);
            byte[] photo = Photo(SKColors.Red);
            // Calls the page's capture callback directly with a PNG, as the camera would on
            // success.
            UI.Run(() => bp.ImageCaptureCallback(new OceanAsyncResult<byte[]>(photo)));
            var prompt = UI.WaitFind<ProfileImageSavePromptPopup>(bp);
            // Choosing Default saves the picture as that person's default image.
            UI.Click(prompt, Strings.btn_default);
            UI.WaitFor(() => !((BillingPartyProfileViewModel)bp.BindingContext).IsPageBusy, "the photo saved");

            // The relationships list shows each person's default picture.
            UI.Run(() => bp.Navigation.PopAsync());
            // Pops back to the profile and reopens the relationships list, so its thumbnails load
            // afresh rather than coming from the earlier list.
            INavigation back = UI.WaitForPage<BillingPartiesAndRelsPage>().Navigation;
            UI.Run(() => back.PopAsync());
            var rels = OpenOption<BillingPartiesAndRelsPage>(UI.WaitForPage<PatientProfilePage>(), Strings.op_bill_part_and_rels);
            var vm = (BillingPartiesAndRelsViewModel)rels.BindingContext;
            // Item 0 of group 0 is Mark Berg, the billing party. The lambda returns null until his
            // ThumbImage has bytes.
            byte[] thumb = UI.WaitFor(() => vm.ItemsSource.FirstOrDefault()?.FirstOrDefault()?.ThumbImage is byte[] t && t.Length > 0 ? t : null, "Mark Berg's picture");
            using SKBitmap shown = SKBitmap.Decode(thumb);
            // Only the centre pixel is checked, and loosely, so scaling or re-encoding of the
            // thumbnail still passes as red.
            SKColor middle = shown.GetPixel(shown.Width / 2, shown.Height / 2);
            Assert.True(middle.Red > 200 && middle.Green < 50 && middle.Blue < 50, middle.ToString());
        }

        // --- the way in: the search page the Patients card pushes, then a result's profile ---

        PatientProfilePage OpenProfile()
        {
            // Waits for the phone number to show, so the profile's data has arrived and not just
            // the page.
            PatientProfilePage page = _app.OpenPatientProfile("Berg, Anna");
            UI.WaitFor(() => ShownTexts(page).Contains("555-0310"), "the profile filled in");
            return page;
        }

        BillingPartyProfilePage OpenBillingParty(PatientProfilePage profile)
        {
            var rels = OpenOption<BillingPartiesAndRelsPage>(profile, Strings.op_bill_part_and_rels);
            var vm = (BillingPartiesAndRelsViewModel)rels.BindingContext;
            UI.WaitFor(() => vm.ItemsSource.Count > 0, "billing parties");
            // The first row of the first group is the billing party. The number 555-0390 appearing
            // marks his profile as loaded.
            UI.Run(() => UI.Find<ListView>(rels).SelectedItem = vm.ItemsSource[0][0]);
            BillingPartyProfilePage page = UI.WaitForPage<BillingPartyProfilePage>();
            UI.WaitFor(() => ShownTexts(page).Contains("555-0390"), "the billing party's profile");
            return page;
        }

        /// <summary>Taps the profile option row with this label (shown or hidden by a licence).</summary>
        static T OpenOption<T>(PatientProfilePage profile, string label) where T : Page
        {
            // Taps the label's parent row rather than the label, and then waits for the pushed
            // page of type T.
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(UI.Find<PatientOptionsCard>(profile), l => l.Text == label).Parent));
            return UI.WaitForPage<T>();
        }

        // --- comments ---

        static EditPatientCommentPage AddComment(PatientCommentsPage page)
        {
            // Waits for the list to finish loading before tapping the add button, which is the
            // ViewButton that Find returns.
            UI.WaitFor(() => !((PatientCommentsViewModel)page.BindingContext).IsContentBusy, "comments");
            UI.Tap(UI.Find<ViewButton>(page));
            return UI.WaitForPage<EditPatientCommentPage>();
        }

        static EditPatientCommentPage EditComment(PatientCommentsPage page, string text)
        {
            var vm = (PatientCommentsViewModel)page.BindingContext;
            // Builds the cell for the comment with this exact text and taps its first image, which
            // opens the editor.
            UI.Tap(UI.Run(() => (View)UI.Tree(((ViewCell)Cell(UI.Find<ListView>(page), vm.ItemsSource.First(c => c.Comment == text))).View).OfType<Image>().First()));
            return UI.WaitForPage<EditPatientCommentPage>();
        }

        static void Pick(Page page, string title)
        {
            var popup = UI.WaitFind<BaseListPopup>(page);
            // Selecting the item in the popup's list picks that option; the titles are matched
            // exactly.
            UI.Run(() => UI.Find<ListView>(popup).SelectedItem = popup.ItemsSource.Cast<SelectableIdItem>().First(i => i.Title == title));
        }

        static string[] Comments(PatientCommentsViewModel vm) =>
            UI.Run(() => vm.ItemsSource.Select(c => c.CommentType + "|" + c.Comment + "|" + c.IsEditable).OrderBy(c => c).ToArray());

        /// <summary>
        /// Finds an image by its file name, such as the save or delete icon.
        /// </summary>
        static Image Icon(Page page, string file) => UI.Find<Image>(page, i => (i.Source as FileImageSource)?.File == file);

        // --- what a list shows ---

        static string[] Balances(BalanceSummaryPage page)
        {
            var vm = (BalanceSummaryViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "balances");
            return UI.Run(() => vm.ItemsSource.Select(i => string.Join("|", Row(UI.Find<ListView>(page), i).Select(Amount))).ToArray());
        }

        /// <summary>
        /// Parses with currency style under the current culture and prints with "0.##". For
        /// example, "$1,234.50" becomes "1234.5" where "$" is that culture's symbol, and text that
        /// does not parse is returned unchanged.
        /// </summary>
        static string Amount(string text) => decimal.TryParse(text, System.Globalization.NumberStyles.Currency, null, out decimal d) ? d.ToString("0.##") : text;

        /// <summary>
        /// Resolves a DataTemplateSelector for the item first, then creates and binds a fresh cell.
        /// This yields what a row for the item would show without relying on the list's own
        /// rendered rows.
        /// </summary>
        static Cell Cell(ListView list, object item) => UI.Run(() =>
        {
            DataTemplate template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, list) : list.ItemTemplate;
            var cell = (Cell)template.CreateContent();
            cell.BindingContext = item;
            return cell;
        });

        /// <summary>The texts the list's cell for this item shows.</summary>
        static string[] Row(ListView list, object item) =>
            UI.Run(() => UI.Tree(((ViewCell)Cell(list, item)).View).OfType<Label>().Where(Shown).Select(l => l.Text).ToArray());

        /// <summary>
        /// An element counts as shown only if it and every VisualElement ancestor are visible. A
        /// label with null or empty text counts as hidden, while non-labels substitute "x" so that
        /// text never hides them. The recursion stops at the first parent that is not a
        /// VisualElement.
        /// </summary>
        static bool Shown(VisualElement e) => e.IsVisible && !string.IsNullOrEmpty((e as Label)?.Text ?? "x") && (e.Parent is not VisualElement p || Shown(p));

        static List<string> ShownTexts(Element root) => UI.Run(() => UI.Tree(root).OfType<Label>().Where(Shown).Select(l => l.Text).ToList());

        // --- the device ---

        /// <summary>What the Android stand-in printed while the action ran.</summary>
        static string Printed(Action action)
        {
            // Console.Out is swapped for a tee for the duration of the action and restored in
            // finally, even if the action throws.
            TextWriter original = Console.Out;
            var copy = new StringWriter();
            Console.SetOut(new Tee(original, copy));
            try { action(); UI.Run(() => 0); }
            finally { Console.SetOut(original); }
            return copy.ToString();
        }

        /// <summary>
        /// Writes every character or string to both writers, so output still reaches the console
        /// while a copy is kept.
        /// </summary>
        sealed class Tee : TextWriter
        {
            readonly TextWriter _a, _b;
            public Tee(TextWriter a, TextWriter b) { _a = a; _b = b; }
            public override System.Text.Encoding Encoding => _a.Encoding;
            /// <summary>
            /// Both calls lock on the copy, so writes from different threads do not interleave
            /// within one call.
            /// </summary>
            public override void Write(char value) { lock (_b) { _a.Write(value); _b.Write(value); } }
            public override void Write(string value) { lock (_b) { _a.Write(value); _b.Write(value); } }
        }

        static byte[] Photo(SKColor color)
        {
            // Builds a 64x64 bitmap filled with one colour and encodes it as a PNG at quality 100.
            using var bitmap = new SKBitmap(64, 64);
            bitmap.Erase(color);
            using SKData data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}
