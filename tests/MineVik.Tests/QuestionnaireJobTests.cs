/*
 * Drives the questionnaire job end to end through the app's real pages after the shared AppFixture
 * has logged in, and checks the outcome against the fixture's in-memory server store. Each test
 * opens a patient from the search page and walks the choose-questionnaire wizard. It then sets the
 * signer and per-page radio options, loads the QuestionPage, moves between its pages with the
 * navigation icons and signs. The helpers all act through UI and then wait with UI.WaitFor,
 * WaitFind or WaitForPage until the app shows the result, so they must be called in the order the
 * app's pages and popups appear. Tests that empty server tables or change app settings put them
 * back in finally blocks, holding the store's Sync lock for table changes, because the app and
 * store are shared across the test collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Acr.XamForms.SignaturePad;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Questionnaire;
using MineVik.DataModel.Settings;
using MineVik.MineVik;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;
using CheckBox = MineVik.MobileShared.Views.CheckBox;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.Tests
{
    /// <summary>
    /// The questionnaire job, after a real log-in. The server grants no SuperQuestionnaire licence,
    /// so the home page has no Questionnaire card: each test starts from the SearchQPatientsPage
    /// that card pushes.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class QuestionnaireJobTests
    {
        /// <summary>
        /// MedicalHistory is the title every helper matches when picking a questionnaire item.
        /// Alice and Clara are entity IDs chosen in the signer popup and later compared with the
        /// stored signature's RecordID; Clara is also compared with the stored PatientID.
        /// </summary>
        const string MedicalHistory = "Medical History", Alice = "{E0000000-0000-0000-0000-000000000001}", Clara = "{A0000000-0000-0000-0000-000000000003}";
        /// <summary>
        /// English question texts, matched against CardQuestion.Question to find cards; the Spanish
        /// test passes its own literal texts instead.
        /// </summary>
        const string Dentist = "Who is your family dentist?", Allergic = "Are you allergic to any medicine?", Conditions = "Do you have any of these conditions?",
            Cleaning = "When was your last dental cleaning?", Brushing = "How often do you brush your teeth?", Teeth = "Which teeth are sensitive?";
        /// <summary>
        /// Shared fixture that provides ReachHome and the server Store whose rows the tests read
        /// and temporarily change.
        /// </summary>
        readonly AppFixture _app;
        public QuestionnaireJobTests(AppFixture app) { _app = app; }

        /// <summary>
        /// Loads a partially completed Spanish questionnaire with staff as signer and one card per
        /// page. It answers the open questions, signs as Alice, and checks that the reopened copy
        /// keeps the server's and the new answers but can no longer be edited.
        /// </summary>
        [Fact]
        public void A_started_questionnaire_opens_with_the_servers_answers_skips_to_the_unanswered_and_signed_by_staff_reopens_read_only()
        {
            QuestionnairePage page = OpenPatient("Berg, Anna");
            Choose(page, QuestionnaireType.PartiallyCompleted, "Español");
            SetRadio(page, Strings.staff);
            // The "1" option goes with Load waiting for exactly one card on each page.
            SetRadio(page, "1");
            QuestionPage questions;
            // The skip setting is on only while the first page is loaded and the first next is
            // taken, and it is turned off again in finally so later tests in the shared app step
            // page by page.
            UI.Run(() => Program.SetQuestionnaireSkipToUnansweredSetting(true));
            try
            {
                questions = Load(page, 1);
                // The pages the server's answers fill are passed over to the unanswered conditions.
                Tick(Card(Go(questions, "next_question.png"), "¿Tiene alguna de estas condiciones?"), "Asma");
            }
            finally
            {
                UI.Run(() => Program.SetQuestionnaireSkipToUnansweredSetting(false));
            }
            // Stepping back from the conditions page passes the allergy page, already answered
            // "No" by the server, then the dentist page: these are the answered pages the skip
            // jumped over.
            Assert.Equal(new[] { "No" }, Ticked(Card(Go(questions, "prev_question.png"), "¿Es alérgico a algún medicamento?")));
            CardQuestion dentist = Card(Go(questions, "prev_question.png"), "¿Quién es su dentista familiar?");
            Assert.Equal("Dr. Grace Hill", UI.Run(() => UI.Find<Editor>(dentist).Text));
            // From the dentist page the required-next icon jumps straight to the brushing
            // question, the one still unanswered, and "Dos veces al día" is picked there.
            Pick(Go(questions, "req_next_question.png"), "Dos veces al día");
            Sign(questions, Alice);
            // Signing as staff needs no confirmation: the test only waits for the return to the
            // questionnaire page and for the item to appear under the completed header.
            UI.WaitFor(() => UI.Current == page && Items(page).Contains(Strings.q_listheader_completed + ": " + MedicalHistory), "the questionnaire listed as submitted");

            // The completed copy is loaded with one card per page. SaveVisible false and the
            // disabled editor show that it opens read-only.
            questions = Reopen(page, QuestionnaireType.Completed, 1);
            Assert.False(UI.Run(() => ((QuestionViewModel)questions.BindingContext).SaveVisible));
            dentist = Card(Go(questions, "next_question.png"), "¿Quién es su dentista familiar?");
            Assert.False(UI.Run(() => UI.Find<Editor>(dentist).IsEnabled));
            // Each Go waits for a real page change, so the bare calls step over exactly one page
            // each and the checked cards are found on the pages that follow.
            Go(questions, "next_question.png");
            Assert.Equal(new[] { "Asma" }, Ticked(Card(Go(questions, "next_question.png"), "¿Tiene alguna de estas condiciones?")));
            Go(questions, "next_question.png");
            Assert.Contains("Dos veces al día", UI.Texts(Card(Go(questions, "next_question.png"), "¿Con qué frecuencia se cepilla los dientes?")));
            // The signature row is found by the ID of the patient questionnaire the server already
            // held; RecordID and SignerType show that staff signed as Alice.
            JsonObject signature = Signature("{1E000000-0000-0000-0000-000000000001}");
            Assert.Equal(new[] { Alice, "Employee" }, new[] { (string)signature["RecordID"], (string)signature["SignerType"] });
        }

        /// <summary>
        /// Answers a new English questionnaire with the "Final Records" timepoint, three cards per
        /// page and the patient as signer. It then signs as Clara, leaves patient mode through the
        /// passcode, and checks the reopened answers and the server's rows.
        /// </summary>
        [Fact]
        public void A_new_questionnaire_answered_page_by_page_and_signed_by_the_patient_is_handed_back_through_the_passcode_and_reopens_with_its_answers()
        {
            QuestionnairePage page = OpenPatient("Diaz, Clara");
            Choose(page, QuestionnaireType.NewQuestionnaires, "English", "Final Records");
            SetRadio(page, Strings.patient);
            SetRadio(page, "3");
            QuestionPage questions = Load(page, 3);
            // The editor, check box and date entry are set directly on their controls; only the
            // drop-down answer goes through its popup with Pick.
            UI.Run(() => UI.Find<Editor>(Card(questions, Dentist)).Text = "Dr. Ray Holt");
            Tick(Card(questions, Allergic), "Yes");
            Go(questions, "next_question.png");
            Tick(Card(questions, Conditions), "Diabetes");
            UI.Run(() => UI.Find<DateEntry>(Card(questions, Cleaning)).Date = new DateTime(2025, 6, 2));
            Pick(questions, "Once a day");
            Go(questions, "next_question.png");
            // Teeth are toggled by clicking the buttons labelled with their numbers; the reopened
            // check reads them back from their button colour.
            UI.Click(Card(questions, Teeth), "3");
            UI.Click(Card(questions, Teeth), "14");

            // The patient signs and confirms; after the thanks the device goes back to staff
            // behind the passcode.
            SignPage sign = Sign(questions, Clara);
            // A patient signing gets a confirm popup on the sign page, unlike the staff flow of
            // the first test.
            UI.Click(UI.WaitFind<ConfirmPopup>(sign), global::MineVik.MobileShared.Resources.Strings.ok);
            UI.WaitFor(() => UI.Current == questions, "the question page again");
            UI.Click(UI.WaitFind<NotificationPopup>(questions, p => p.Title == Strings.pu_title_thank_you), global::MineVik.MobileShared.Resources.Strings.ok);
            // "1234" is the staff passcode the fixture's account accepts; the wrong-passcode test
            // refuses "9999".
            EnterPasscode(UI.WaitForPage<QuestionnairePasscodePage>(), "1234");
            UI.WaitFor(() => UI.Current == questions, "the question page after the passcode");
            // Closing the question page while in patient mode asks for the passcode a second time
            // before returning to the questionnaire page.
            UI.Tap(Icon(questions, "ic_clear.png"));
            EnterPasscode(UI.WaitForPage<QuestionnairePasscodePage>(), "1234");
            UI.WaitFor(() => UI.Current == page && Items(page).Contains(Strings.q_listheader_completed + ": " + MedicalHistory), "the questionnaire listed as submitted");

            questions = Reopen(page, QuestionnaireType.Completed, 3);
            var vm = (QuestionnaireViewModel)page.BindingContext;
            // The timepoint chosen in the wizard comes back as the suffix of the stored
            // questionnaire's timepoint text.
            Assert.EndsWith(" - Final Records", UI.Run(() => vm.TimepointSelection));
            Assert.Equal("Dr. Ray Holt", UI.Run(() => UI.Find<Editor>(Card(questions, Dentist)).Text));
            Assert.Equal(new[] { "Yes" }, Ticked(Card(questions, Allergic)));
            Go(questions, "next_question.png");
            Assert.Equal(new[] { "Diabetes" }, Ticked(Card(questions, Conditions)));
            Assert.Equal(new DateTime(2025, 6, 2), UI.Run(() => UI.Find<DateEntry>(Card(questions, Cleaning)).Date));
            Assert.Contains("Once a day", UI.Texts(Card(questions, Brushing)));
            Go(questions, "next_question.png");
            // Selected teeth are the buttons drawn with white text. Sorting the texts as strings
            // puts "14" before "3".
            Assert.Equal(new[] { "14", "3" }, UI.Run(() => UI.Tree(Card(questions, Teeth)).OfType<Button>().Where(b => b.TextColor == Color.White).Select(b => b.Text).OrderBy(t => t).ToArray()));
            // The new questionnaire's server ID is taken from the completed list item, so the
            // signature and patient rows can be matched to it.
            string id = UI.Run(() => vm.QuestionnaireItemsSource.SelectMany(g => g).First(i => i.Type == QuestionnaireType.Completed && i.Title == MedicalHistory).PatientQuestionnaireID);
            JsonObject signature = Signature(id);
            Assert.Equal(new[] { Clara, "Patient" }, new[] { (string)signature["RecordID"], (string)signature["SignerType"] });
            // Reading the store's rows under its Sync lock keeps them from changing while Single
            // scans them.
            lock (_app.Store.Sync)
                Assert.Equal(Clara, (string)_app.Store.Rows("PatientQuestionnaires").Single(r => OceanServer.Rows.Same(r["ID"], id))["PatientID"]);
        }

        /// <summary>
        /// Checks input handling on a new questionnaire. It covers Load before the choices are
        /// made, a load whose layout has vanished from the server, signing with required answers
        /// missing, a wrong passcode, and a search with no layouts at all.
        /// </summary>
        [Fact]
        public void The_checks_on_input_load_before_the_choices_a_failed_load_required_answers_missing_a_wrong_passcode_and_no_questionnaires()
        {
            QuestionnairePage page = OpenPatient("Berg, Ben");
            // Before a questionnaire, its language and timepoint are chosen, Load cannot be pressed.
            Assert.False(UI.Run(() => UI.Find<Button>(page, b => b.Text == Strings.btn_load_questionnaire).IsEnabled));
            Choose(page, QuestionnaireType.NewQuestionnaires, "English", "<" + Strings.default_option_none + ">");
            SetRadio(page, Strings.patient);
            SetRadio(page, "3");

            // A layout the server no longer has: Load says so and can be pressed again.
            List<JsonObject> layouts;
            // layouts is the store's live list, so Clear empties the server's table; saved holds
            // the same row objects, and AddRange in finally puts them back.
            JsonObject[] saved;
            lock (_app.Store.Sync)
            {
                layouts = _app.Store.Rows("Questionnaires");
                saved = layouts.ToArray();
                layouts.Clear();
            }
            try
            {
                UI.Click(page, Strings.btn_load_questionnaire);
                UI.WaitForToast(page, Strings.error_occurred);
                // IsContentBusy back to false shows the failed load ended and left the page
                // usable, which the successful Load after the restore then relies on.
                Assert.False(UI.Run(() => ((QuestionnaireViewModel)page.BindingContext).IsContentBusy));
            }
            finally
            {
                lock (_app.Store.Sync) layouts.AddRange(saved);
            }
            QuestionPage questions = Load(page, 3);
            var vm = (QuestionViewModel)questions.BindingContext;

            // Signing with required answers missing: a notice, the missing ones marked, and the
            // skip button leads to the next page that still lacks one.
            UI.Run(() => UI.Find<Editor>(Card(questions, Dentist)).Text = "Dr. Ray Holt");
            // Only the dentist answer is given, so pressing sign must stop on the required-answers
            // notice and not open the sign page.
            UI.Tap(Icon(questions, "sign.png"));
            UI.Click(UI.WaitFind<NotificationPopup>(questions, p => p.Title == Strings.pu_title_required), global::MineVik.MobileShared.Resources.Strings.ok);
            // Missing required answers are marked with a yellow card background, while the
            // answered dentist card keeps its colour.
            Assert.Equal(Color.Yellow, UI.Run(() => Card(questions, Allergic).BackgroundColor));
            Assert.NotEqual(Color.Yellow, UI.Run(() => Card(questions, Dentist).BackgroundColor));
            Assert.Same(questions, UI.Current);
            // After the jump the brushing card is marked too, and the required-next icon is hidden
            // on this page.
            Go(questions, "req_next_question.png");
            Assert.Equal(Color.Yellow, UI.Run(() => Card(questions, Brushing).BackgroundColor));
            Assert.False(UI.Run(() => vm.ReqNextVisible));

            // Leaving patient mode takes the staff passcode: a wrong one is refused.
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(questions, l => l.Text == Strings.patient_mode).Parent));
            QuestionnairePasscodePage passcode = UI.WaitForPage<QuestionnairePasscodePage>();
            EnterPasscode(passcode, "9999");
            UI.WaitForToast(passcode, Strings.passcode_incorrect);
            Assert.Same(passcode, UI.Current);
            EnterPasscode(passcode, "1234");
            // The wait also checks the view model's ModeSelection, so a return to the page without
            // a switch to staff mode would not pass.
            UI.WaitFor(() => UI.Current == questions && vm.ModeSelection == Strings.staff_mode, "staff mode");

            // Without questionnaire layouts on the server the search says so and goes home.
            lock (_app.Store.Sync)
            {
                // saved is refilled with the restored rows, because the second clear empties the
                // same live list again.
                saved = layouts.ToArray();
                layouts.Clear();
            }
            try
            {
                // With no layouts the search page shows a not-supported notice when it opens, and
                // its OK leads back to the home page.
                SearchQPatientsPage search = OpenSearch();
                UI.Click(UI.WaitFind<NotificationPopup>(search, p => p.Title == Strings.not_supported), global::MineVik.MobileShared.Resources.Strings.ok);
                UI.WaitForPage<HomePage>();
            }
            finally
            {
                lock (_app.Store.Sync) layouts.AddRange(saved);
            }
        }

        /// <summary>
        /// Reaches the home page through the fixture and navigates to the search page with the same
        /// call a home card would use.
        /// </summary>
        SearchQPatientsPage OpenSearch()
        {
            HomePage home = _app.ReachHome();
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(SearchQPatientsPage)));
            return UI.WaitForPage<SearchQPatientsPage>();
        }

        /// <summary>
        /// Searches by the patient's index name and selects the matching result. History entries
        /// are skipped so only a fresh search result is picked. The method returns once the
        /// questionnaire page is up with its wizard's first popup.
        /// </summary>
        QuestionnairePage OpenPatient(string indexName)
        {
            SearchQPatientsPage search = OpenSearch();
            var vm = (SuperQPatientSearchViewModel)search.BindingContext;
            var bar = UI.Find<BaseSearchBar>(search);
            UI.Run(() => { bar.Text = indexName; bar.OnSearchButtonPressed(); });
            RecentEntity patient = UI.WaitFor(() => vm.ItemsSource.FirstOrDefault(i => !i.IsHistory && i.IndexName == indexName), "the patient found");
            UI.Run(() => UI.Find<ListView>(search).SelectedItem = patient);
            QuestionnairePage page = UI.WaitForPage<QuestionnairePage>();
            UI.WaitFind<ChooseQuestionnairePopup>(page);
            return page;
        }

        /// <summary>The wizard's steps: the questionnaire, its language and, for a new one, the timepoint.</summary>
        static void Choose(QuestionnairePage page, QuestionnaireType type, string language, string timepoint = null)
        {
            // The item comes from the view model's grouped list by type and title; First throws if
            // the server offers no such questionnaire.
            var vm = (QuestionnaireViewModel)page.BindingContext;
            QuestionnaireItem item = UI.Run(() => vm.QuestionnaireItemsSource.SelectMany(g => g).First(i => i.Type == type && i.Title == MedicalHistory));
            UI.Run(() => UI.Find<ListView>(UI.WaitFind<ChooseQuestionnairePopup>(page)).SelectedItem = item);
            UI.Select<LanguageStyle>(UI.WaitFind<ChooseLanguageStylePopup>(page), s => s.Description == language);
            if (timepoint != null)
                UI.Select<ITimepoint>(UI.WaitFind<ChooseTimepointPopup>(page), t => t.Description == timepoint);
            // The choices count as made only once Load is enabled and the wizard view has left the
            // page.
            UI.WaitFor(() => vm.LoadEnabled && UI.Find<Wizard>(page) == null, "the choices made");
        }

        /// <summary>
        /// cards is the number of cards per page the chosen radio option sets; waiting for that
        /// count shows the first page is fully built.
        /// </summary>
        static QuestionPage Load(QuestionnairePage page, int cards)
        {
            UI.Click(page, Strings.btn_load_questionnaire);
            QuestionPage questions = UI.WaitForPage<QuestionPage>();
            UI.WaitFor(() => UI.Tree(questions).OfType<CardQuestion>().Count() == cards, cards + " questions shown");
            return questions;
        }

        /// <summary>The questionnaire chosen again from the page's drop-down, loaded as it is stored.</summary>
        static QuestionPage Reopen(QuestionnairePage page, QuestionnaireType type, int cards)
        {
            // Picks the stored questionnaire again through the page's drop-down instead of the
            // wizard, then loads it.
            var vm = (QuestionnaireViewModel)page.BindingContext;
            UI.Tap(UI.Find<DropDownButton>(page));
            QuestionnaireItem item = UI.Run(() => vm.QuestionnaireItemsSource.SelectMany(g => g).First(i => i.Type == type && i.Title == MedicalHistory));
            UI.Run(() => UI.Find<ListView>(UI.WaitFind<ChooseQuestionnairePopup>(page)).SelectedItem = item);
            // A stored questionnaire keeps its own timepoint, so the disabled timepoint choice and
            // an idle page signal that it has been fetched.
            UI.WaitFor(() => !vm.TimepointEnabled && !vm.IsContentBusy, "the stored questionnaire fetched");
            return Load(page, cards);
        }

        /// <summary>
        /// Taps the option's Content view, not the option itself.
        /// </summary>
        static void SetRadio(Page page, string text) =>
            UI.Tap(UI.Run(() => ((ContentView)UI.Find<RadioButtonOption>(page, o => o.Text == text)).Content));

        /// <summary>
        /// Waits for the card, so it also serves to wait for a page to show a given question.
        /// </summary>
        static CardQuestion Card(Page page, string question) => UI.WaitFind<CardQuestion>(page, c => c.Question == question);

        /// <summary>
        /// An answer's label and its check box share one StackLayout; Single throws unless there is
        /// exactly one check box next to that label.
        /// </summary>
        static CheckBox Box(CardQuestion card, string answer) =>
            UI.Run(() => ((StackLayout)UI.Find<Label>(card, l => l.Text == answer).Parent).Children.OfType<CheckBox>().Single());

        /// <summary>
        /// Ticks by setting IsChecked on the control, as a tap would.
        /// </summary>
        static void Tick(CardQuestion card, string answer)
        {
            CheckBox box = Box(card, answer);
            UI.Run(() => box.IsChecked = true);
        }

        /// <summary>
        /// Reads IsSelected on every check box in the card and returns the texts of their sibling
        /// labels, in layout order.
        /// </summary>
        static string[] Ticked(CardQuestion card) =>
            UI.Run(() => UI.Tree(card).OfType<CheckBox>().Where(b => b.IsSelected).Select(b => ((StackLayout)b.Parent).Children.OfType<Label>().Single().Text).ToArray());

        /// <summary>Opens the page's drop-down question and picks the answer.</summary>
        static void Pick(QuestionPage page, string answer)
        {
            // Assumes the page has one drop-down; Find returns the first it meets.
            UI.Tap(UI.Find<DropDownButton>(page));
            UI.Select<OptionItem>(UI.WaitFind<QuestionDropDownPopup>(page), o => o.Title == answer);
            // Done once the answer text is on the page and the popup has closed.
            UI.WaitFor(() => UI.Texts(page).Contains(answer) && UI.Find<QuestionDropDownPopup>(page) == null, "the answer chosen");
        }

        /// <summary>
        /// Matches the icon by its image file name; buttons whose image is not a FileImageSource
        /// never match.
        /// </summary>
        static ImageButton Icon(Page page, string file) => UI.Find<ImageButton>(page, b => (b.Image as FileImageSource)?.File == file);

        /// <summary>Taps the navigation icon and waits for the other page's questions.</summary>
        static QuestionPage Go(QuestionPage page, string icon)
        {
            // Remembers the current first card; the page has changed once cards are shown and that
            // card is no longer among them. If the tap does not change the page, the wait is never
            // satisfied.
            CardQuestion first = UI.Run(() => UI.Tree(page).OfType<CardQuestion>().First());
            UI.Tap(Icon(page, icon));
            UI.WaitFor(() => UI.Tree(page).OfType<CardQuestion>().Any() && !UI.Tree(page).Contains(first), "the other page");
            // Returns the same page so calls can be chained, as in Card(Go(...), ...).
            return page;
        }

        /// <summary>
        /// Opens the sign page, picks the signer by entity ID and draws a short stroke so the pad
        /// is not empty, then submits. It returns the sign page because a patient signer still has
        /// to confirm there.
        /// </summary>
        static SignPage Sign(QuestionPage questions, string signer)
        {
            UI.Tap(Icon(questions, "sign.png"));
            SignPage sign = UI.WaitForPage<SignPage>();
            UI.Select<IRelationship>(UI.WaitFind<ChooseUserPopup>(sign), r => r.EntityID == signer);
            UI.WaitFor(() => UI.Find<ChooseUserPopup>(sign) == null, "the signer chosen");
            UI.Run(() => UI.Find<SignaturePadView>(sign).LoadDrawPoints(new[] { new DrawPoint(10, 60), new DrawPoint(80, 20), new DrawPoint(150, 70) }));
            UI.Click(sign, Strings.btn_submit);
            return sign;
        }

        /// <summary>
        /// Clicks the keypad button whose text is each digit in turn.
        /// </summary>
        static void EnterPasscode(QuestionnairePasscodePage page, string digits)
        {
            foreach (char digit in digits)
                UI.Click(page, digit.ToString());
        }

        /// <summary>The questionnaire list as "group: title".</summary>
        static List<string> Items(QuestionnairePage page)
        {
            // Joins each group key with each item title, in the form the tests compare with the
            // completed header plus ": " plus the title.
            var vm = (QuestionnaireViewModel)page.BindingContext;
            return UI.Run(() => vm.QuestionnaireItemsSource.SelectMany(g => g.Select(i => g.Key + ": " + i.Title)).ToList());
        }

        /// <summary>
        /// Single fails unless the store holds exactly one signature row for that patient
        /// questionnaire.
        /// </summary>
        JsonObject Signature(string patientQuestionnaireId)
        {
            lock (_app.Store.Sync)
                return _app.Store.Rows("QuestionnaireSignatures").Single(s => OceanServer.Rows.Same(s["PatientQuestionnaireID"], patientQuestionnaireId));
        }
    }
}
