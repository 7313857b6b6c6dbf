/*
 * Checks the billing party, doctor, contact and non-patient profiles against the server's data:
 * each test starts from a search through _app.Search, opens the first result or a named row, and
 * follows profile option rows. OpenDoctor, Option, Relationships, Contacts and OpenContact each
 * wait until the view model is no longer busy before returning a page. What a page shows is read
 * through Shown, which keeps a label only when it and every visual ancestor are visible and its
 * text is not empty. Row builds a cell from the list's own template to read a row's labels. The
 * tests that add store rows remove them again in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MineVik.DataModel.Entities;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The billing party, doctor and contact jobs, after a real log-in. The server grants no
    /// licence, so the home page has neither the Billing parties nor the Doctors card: each job
    /// starts from the search page that card pushes, and a profile option is tapped as its row.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class BillingDoctorJobTests
    {
        /// <summary>
        /// Clara's ID is compared with the EntityID of the patient profile that the referred-in row
        /// opens.
        /// </summary>
        const string Anna = "{A0000000-0000-0000-0000-000000000001}", Clara = "{A0000000-0000-0000-0000-000000000003}";
        readonly AppFixture _app;
        public BillingDoctorJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void A_billing_partys_profile_shows_the_servers_info_and_the_patients_it_pays_for()
        {
            var search = _app.Search<SearchBillingPartiesPage>("berg");
            var found = (BaseSearchViewModel)search.BindingContext;
            // Each result is turned into its row's shown texts, so this checks the row's text and
            // that "berg" finds a single billing party.
            Assert.Equal(new[] { "Berg, Mark" }, UI.Run(() => found.ItemsSource.SelectMany(i => Row(UI.Find<ListView>(search), i)).ToArray()));

            UI.Run(() => UI.Find<ListView>(search).SelectedItem = found.ItemsSource[0]);
            var page = UI.WaitForPage<BillingPartyProfilePage>();
            var vm = (BillingPartyProfileViewModel)page.BindingContext;
            // The profile is read only once both patients are listed, as the patient rows arrive
            // with the rest of the profile.
            UI.WaitFor(() => !vm.IsContentBusy && vm.ItemsSource.Count == 2, "the profile filled in");
            List<string> shown = ShownTexts(page);
            // Shown texts are compared exactly, leading space included; the address is one label
            // with a newline between street and city.
            foreach (string text in new[] { " Mark (Mark) Berg", "555-0300", "555-0390", "mark.berg@mail.example", "7 Pine Lane\nSpringfield, IL 62702" })
                Assert.Contains(text, shown);
            // Each patient row shows the name and the entity type, joined by "|".
            Assert.Equal(new[] { "Anna Berg|" + Strings.et_patient, "Ben Berg|" + Strings.et_patient }, Rows(page, vm.ItemsSource));
        }

        [Fact]
        public void A_doctors_profile_shows_the_servers_info_and_the_statistics_over_the_patients_referred()
        {
            var search = _app.Search<SearchDoctorsPage>("hill");
            var found = (BaseSearchViewModel)search.BindingContext;
            Assert.Equal(new[] { "Hill, Grace" }, UI.Run(() => found.ItemsSource.SelectMany(i => Row(UI.Find<ListView>(search), i)).ToArray()));

            DoctorProfilePage page = OpenDoctor(search);
            var vm = (DoctorProfileViewModel)page.BindingContext;
            List<string> shown = ShownTexts(page);
            foreach (string text in new[] { " Grace (Dr. Hill) Hill", "555-0200", "555-0209", "grace.hill@dentist.example", "12 Oak Road\nSpringfield, IL 62701", "http://hill-dentistry.example", "Hill Family Dentistry" })
                Assert.Contains(text, shown);
            // The view model holds these statistics as strings, so the expected amounts are
            // formatted with "C" in the current culture and compared in order.
            Assert.Equal(new[] { 5800m, 2580m, 3000m, 2800m, 600m, 120m, 300m, 0m }.Select(m => m.ToString("C")),
                UI.Run(() => new[] { vm.StartAllTime, vm.Payments, vm.Charges, vm.UnbilledContracts, vm.UnbilledBenefits, vm.PatientTotal, vm.InsuranceTotal, vm.UnstartedTreatment }));
            // The statistics need the Financials licence, which the server did not grant.
            Assert.False(UI.Run(() => Shown(UI.Find<DoctorStatisticsCard>(page))));
        }

        [Fact]
        public void A_swipe_to_the_next_doctor_shows_no_website_of_the_one_before()
        {
            // OpenDoctor takes the first result, so "dr" has to list Hill first, as the website
            // assert shows.
            DoctorProfilePage page = OpenDoctor(_app.Search<SearchDoctorsPage>("dr"));
            var vm = (DoctorProfileViewModel)page.BindingContext;
            Assert.Contains("http://hill-dentistry.example", ShownTexts(page));

            UI.Run(() => vm.SwipedLeft());
            // Waits on both the name and the practice, so the profile is known to be Jones's
            // before the website is checked.
            UI.WaitFor(() => !vm.IsContentBusy && vm.ProfileMugshot.Name == " Ivan (Dr. Jones) Jones" && vm.PracticeName == "Jones Oral Surgery", "the next doctor's profile");
            // A separate wait with its own 5 second limit, so a website label left over from Hill
            // fails here rather than in the wait above.
            UI.WaitFor(() => !ShownTexts(page).Contains("http://hill-dentistry.example"), "the website hidden", TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void A_doctor_lists_the_patients_referred_in_and_out_and_a_referred_in_row_opens_the_patients_profile()
        {
            DoctorProfilePage doctor = OpenDoctor(_app.Search<SearchDoctorsPage>("jones"));
            var outPage = Option<ReferredOutPage>(doctor, Strings.op_referred_out);
            var outVm = (ReferredOutViewModel)outPage.BindingContext;
            UI.WaitFor(() => !outVm.IsContentBusy, "referred out");
            Assert.Equal(new[] { "Berg, Anna", "Diaz, David" }, Rows(outPage, outVm.ItemsSource));

            // Going back leaves the doctor's profile on top, and the next option is tapped there.
            UI.Run(() => outPage.Navigation.PopAsync());
            var inPage = Option<ReferredInPage>(UI.WaitForPage<DoctorProfilePage>(), Strings.op_referred_in);
            var inVm = (ReferredInViewModel)inPage.BindingContext;
            UI.WaitFor(() => !inVm.IsContentBusy, "referred in");
            Assert.Equal(new[] { "Diaz, Clara" }, Rows(inPage, inVm.ItemsSource));
            UI.Run(() => UI.Find<ListView>(inPage).SelectedItem = inVm.ItemsSource[0]);
            // The referred-in row opens that patient's profile, identified by her entity ID.
            Assert.Equal(Clara, UI.WaitForPage<PatientProfilePage>().EntityID);
        }

        [Fact]
        public void A_doctors_relationships_and_history_newest_first()
        {
            DoctorProfilePage doctor = OpenDoctor(_app.Search<SearchDoctorsPage>("hill"));
            var rels = Relationships(doctor);
            Assert.Equal(new[] { "Quinn, Nora|Aunt" }, Rows(rels, ((RelationshipsViewModel)rels.BindingContext).ItemsSource));

            UI.Run(() => rels.Navigation.PopAsync());
            var history = Option<HistoryPage>(UI.WaitForPage<DoctorProfilePage>(), "History");
            var vm = (HistoryViewModel)history.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "history");
            // Builds a timestamp as the history row shows it: at(-7, "14:00") is seven days before
            // today at 14:00, written month/day/year with a 12-hour time, e.g. "2:00 PM".
            Func<int, string, string> at = (day, time) => DateTime.Today.AddDays(day).Add(TimeSpan.Parse(time)).ToString("M/dd/yyyy h:mm tt");
            // The e-mail from a week ago comes before the letter from thirty days ago: newest
            // first.
            Assert.Equal(new[] { "E-mail|" + at(-7, "14:00") + "|Progress report for Anna Berg", "Letter|" + at(-30, "9:30") + "|Thank you for the referral of Anna Berg" },
                Rows(history, vm.ItemsSource));
        }

        [Fact]
        public void A_doctors_contacts_and_a_contacts_profile()
        {
            ContactsPage contacts = Contacts();
            var vm = (ContactsViewModel)contacts.BindingContext;
            Assert.Equal(new[] { "Megan Ross|Office manager", "Paul Tran|Hygienist" }, Rows(contacts, vm.ItemsSource));

            EntityContactProfilePage page = OpenContact(contacts, "Megan Ross");
            List<string> shown = ShownTexts(page);
            // Besides the name and address, the notes heading and the note text are both shown.
            foreach (string text in new[] { " Megan (Megan) Ross", "12 Oak Road\nSpringfield, IL 62701", Strings.doctor_notes, "Prefers e-mail" })
                Assert.Contains(text, shown);
            Assert.Equal("Office manager", UI.Run(() => ((EntityContactProfileViewModel)page.BindingContext).EntityContactType));
        }

        [Fact]
        public void A_non_patients_profile_opened_from_a_relationship_shows_the_persons_info_phones_and_relations()
        {
            var rels = Relationships(OpenDoctor(_app.Search<SearchDoctorsPage>("hill")));
            // Row 0 is Nora Quinn, the only relationship Hill lists; a non-patient opens the
            // non-patient profile.
            UI.Run(() => UI.Find<ListView>(rels).SelectedItem = ((RelationshipsViewModel)rels.BindingContext).ItemsSource[0]);
            var page = UI.WaitForPage<NonPatientProfilePage>();
            var vm = (NonPatientProfileViewModel)page.BindingContext;
            // The phone numbers fill in after the rest of the profile, so the wait also requires a
            // number to be shown.
            UI.WaitFor(() => !vm.IsContentBusy && vm.ItemsSource.Count == 1 && ShownTexts(page).Contains("555-0400"), "the profile filled in");
            List<string> shown = ShownTexts(page);
            foreach (string text in new[] { " Nora (Nora) Quinn", new DateTime(1956, 8, 21).ToString("d"), "nora.quinn@mail.example", "3 Maple Drive\nSpringfield, IL 62703" })
                Assert.Contains(text, shown);
            Assert.Equal(new[] { "Anna Berg|Granddaughter" }, Rows(page, vm.ItemsSource));
        }

        [Fact]
        public void A_phone_number_saved_without_a_description_is_listed_on_the_profile()
        {
            // A phone row with no description, added for the non-patient the next steps open and
            // taken out again in finally.
            var number = new JsonObject { ["PersonID"] = "{90000000-0000-0000-0000-000000000001}", ["Number"] = "555-0401" };
            lock (_app.Store.Sync) _app.Store.Rows("PhoneNumbers").Add(number);
            try
            {
                var rels = Relationships(OpenDoctor(_app.Search<SearchDoctorsPage>("hill")));
                UI.Run(() => UI.Find<ListView>(rels).SelectedItem = ((RelationshipsViewModel)rels.BindingContext).ItemsSource[0]);
                var page = UI.WaitForPage<NonPatientProfilePage>();
                // Waits for the number already stored, so the profile's numbers have loaded before
                // the new one is looked for.
                UI.WaitFor(() => ShownTexts(page).Contains("555-0400"), "the profile's numbers");
                Assert.Contains("555-0401", ShownTexts(page));
            }
            finally
            {
                lock (_app.Store.Sync) _app.Store.Rows("PhoneNumbers").Remove(number);
            }
        }

        [Fact]
        public void A_contact_with_a_single_name_and_a_called_name_opens_its_profile()
        {
            // A contact whose name is one word, with a called name that differs from it.
            var kim = new JsonObject
            {
                ["EntityContactId"] = "{4D000000-0000-0000-0000-000000000004}", ["RecordId"] = "{D0000000-0000-0000-0000-000000000001}",
                ["EntityContactTypeCode"] = "HYG", ["EntityContactTypeDescription"] = "Hygienist",
                ["Name"] = "Kim", ["FirstName"] = "Kim", ["IndexName"] = "Kim", ["Called"] = "Kimmy", ["Index"] = 3, ["Status"] = 1
            };
            lock (_app.Store.Sync) _app.Store.Rows("EntityContacts").Add(kim);
            try
            {
                EntityContactProfilePage page = OpenContact(Contacts(), "Kim");
                // The profile shows the bare name.
                Assert.Contains("Kim", ShownTexts(page));
            }
            finally
            {
                lock (_app.Store.Sync) _app.Store.Rows("EntityContacts").Remove(kim);
            }
        }

        [Fact]
        public void The_checks_on_input_no_referrals_and_a_contact_without_notes()
        {
            ContactsPage contacts = Contacts();
            EntityContactProfilePage paul = OpenContact(contacts, "Paul Tran");
            // With no notes the notes card is hidden, not shown empty.
            Assert.False(UI.Run(() => Shown(UI.Find<ContactNotesCard>(paul))));

            UI.Run(() => paul.Navigation.PopAsync());
            // Going back twice, first off the contact and then off the contacts list, returns to
            // Hill's profile.
            UI.Run(() => UI.WaitForPage<ContactsPage>().Navigation.PopAsync());
            var outPage = Option<ReferredOutPage>(UI.WaitForPage<DoctorProfilePage>(), Strings.op_referred_out);
            var vm = (ReferredOutViewModel)outPage.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "referred out");
            // With no referrals the list is hidden and the note label is shown in its place.
            Assert.False(UI.Run(() => Shown(UI.Find<ListView>(outPage))));
            Assert.True(UI.Run(() => Shown(UI.Find<Label>(outPage, l => l.Text == Strings.no_referrals_note))));
        }

        // --- the way in: the search page the home card pushes, then a result's profile ---

        static DoctorProfilePage OpenDoctor(SearchDoctorsPage search)
        {
            // Always opens the first result.
            UI.Run(() => UI.Find<ListView>(search).SelectedItem = ((BaseSearchViewModel)search.BindingContext).ItemsSource[0]);
            DoctorProfilePage page = UI.WaitForPage<DoctorProfilePage>();
            UI.WaitFor(() => !((DoctorProfileViewModel)page.BindingContext).IsContentBusy, "the doctor's profile");
            return page;
        }

        /// <summary>Taps the doctor's profile option row with this label (shown or hidden by a licence).</summary>
        static T Option<T>(DoctorProfilePage profile, string label) where T : Page
        {
            // The tap goes to the label's parent, the option row; the cast throws if that parent
            // is not a View.
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(UI.Find<DoctorOptionsCard>(profile), l => l.Text == label).Parent));
            return UI.WaitForPage<T>();
        }

        static RelationshipsPage Relationships(DoctorProfilePage doctor)
        {
            var page = Option<RelationshipsPage>(doctor, Strings.op_relationships);
            UI.WaitFor(() => !((RelationshipsViewModel)page.BindingContext).IsContentBusy, "relationships");
            return page;
        }

        ContactsPage Contacts()
        {
            // Always opens Hill, the doctor whose contacts the tests expect.
            var page = Option<ContactsPage>(OpenDoctor(_app.Search<SearchDoctorsPage>("hill")), "Contacts");
            UI.WaitFor(() => !((ContactsViewModel)page.BindingContext).IsContentBusy, "contacts");
            return page;
        }

        static EntityContactProfilePage OpenContact(ContactsPage contacts, string name)
        {
            // First throws if no contact has this name.
            UI.Run(() => UI.Find<ListView>(contacts).SelectedItem = ((ContactsViewModel)contacts.BindingContext).ItemsSource.First(c => c.Name == name));
            EntityContactProfilePage page = UI.WaitForPage<EntityContactProfilePage>();
            UI.WaitFor(() => !((EntityContactProfileViewModel)page.BindingContext).IsContentBusy, "the contact's profile");
            return page;
        }

        // --- what a page shows ---

        /// <summary>Each item of the page's list as the texts its row shows, joined by "|".</summary>
        static string[] Rows<TItem>(Page page, IEnumerable<TItem> items) =>
            UI.Run(() => items.Select(i => string.Join("|", Row(UI.Find<ListView>(page), i))).ToArray());

        static string[] Row(ListView list, object item)
        {
            // A DataTemplateSelector picks the template for this item; otherwise the list's single
            // template is used.
            DataTemplate template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, list) : list.ItemTemplate;
            // Building the cell by hand and binding the item shows the row's labels without the
            // list rendering them; the cast throws for a template that does not make a ViewCell.
            var cell = (ViewCell)template.CreateContent();
            cell.BindingContext = item;
            // Shown stops climbing at the cell, which is not a VisualElement, so only the row's
            // own views decide visibility.
            return UI.Tree(cell.View).OfType<Label>().Where(Shown).Select(l => l.Text).ToArray();
        }

        /// <summary>
        /// An element counts as shown when it is visible, is not a label with empty text, and each
        /// VisualElement ancestor is shown too.
        /// </summary>
        static bool Shown(VisualElement e) => e.IsVisible && (e is not Label l || !string.IsNullOrEmpty(l.Text)) && (e.Parent is not VisualElement p || Shown(p));

        /// <summary>
        /// Labels under the root in tree order, duplicates kept, so a test can assert a text is on
        /// the page without knowing where.
        /// </summary>
        static List<string> ShownTexts(Element root) => UI.Run(() => UI.Tree(root).OfType<Label>().Where(Shown).Select(l => l.Text).ToList());
    }
}
