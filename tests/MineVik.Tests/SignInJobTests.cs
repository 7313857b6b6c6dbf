/*
 * End-to-end tests of the patient sign-in kiosk and of the staff badge scan, run against the
 * shared app fixture. Each kiosk test starts with OpenKiosk. That helper clears every
 * appointment's SignedIn field and the app's sign-in cache, navigates through the side menu, and
 * answers the three setup popups in order, so no test depends on another's sign-ins. Tests then
 * act as a patient would: they pick from the list, type a name, show a QR code to the camera, or
 * present a face. They then check the kiosk's message and the fixture's store. Every store access
 * takes the store's Sync lock.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using MineVik.DataModel.Locations;
using MineVik.MineVik;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using MenuItem = MineVik.MineVik.Models.MenuItem;

namespace MineVik.Tests
{
    /// <summary>
    /// The patient sign-in kiosk and the badge scan, after a real log-in. The server grants no
    /// licence, so the side menu shows neither entry: each job starts where that menu entry leads
    /// (HamburgerMenu.NavigateTo with its target), and the kiosk's QR scanner, shown only with the
    /// MOBase licence, is tapped though hidden.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SignInJobTests
    {
        /// <summary>
        /// Patient IDs as braced GUID strings, compared against stored rows through
        /// OceanServer.Rows.Same.
        /// </summary>
        const string Anna = "{A0000000-0000-0000-0000-000000000001}", Ben = "{A0000000-0000-0000-0000-000000000002}";
        const string MainStreet = "Main Street Office", Westside = "Westside Office";
        /// <summary>
        /// The OK text from the shared resources, used on confirm and notification popups.
        /// </summary>
        static readonly string Ok = global::MineVik.MobileShared.Resources.Strings.ok;
        readonly AppFixture _app;
        public SignInJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void A_patient_picked_from_the_kiosk_list_signs_in_with_the_birthday_and_leaves_the_list()
        {
            PatientSignInPage page = OpenKiosk(MainStreet);
            // Each row reads as name and time joined by "|", with the time built by Time below.
            Assert.Equal(new[] { "Anna Berg|" + Time(9, 0), "Ben Berg|" + Time(10, 30) }, Listed(page));
            // September 30 is the birthday the kiosk accepts for Ben; the checks test shows
            // September 29 refused.
            Pick(page, "Ben Berg", 9, 30);
            WaitForMessage(page, "Thank you, Ben. You are signed in for your " + Time(10, 30) + " appointment.");
            // A patient who has signed in drops out of the list.
            UI.WaitFor(() => Listed(page).SequenceEqual(new[] { "Anna Berg|" + Time(9, 0) }), "Ben gone from the list");
        }

        [Fact]
        public void A_patient_types_the_name_then_picks_the_birthday_asked_for_and_is_signed_in()
        {
            PatientSignInPage page = OpenKiosk(Westside);
            TypeName(page, "David Diaz");
            Birthday(page, "David Diaz", 12, 24);
            // The greeting uses "Dave", not the typed "David".
            WaitForMessage(page, "Thank you, Dave. You are signed in for your " + Time(11, 0) + " appointment.");
            // The server's appointment row now has SignedIn set.
            Assert.NotNull(Appointment("{F0000000-0000-0000-0000-000000000005}")["SignedIn"]);
        }

        [Fact]
        public void A_patient_shows_the_QR_code_to_the_kiosk_camera_and_is_signed_in()
        {
            PatientSignInPage page = OpenKiosk(MainStreet);
            try
            {
                // The QR payload is the Base64 of the GUID's bytes in Guid.ToByteArray order, in
                // which the first three fields are little-endian.
                Camera.ShowQrCode(Convert.ToBase64String(Guid.Parse(Anna).ToByteArray()));
                // Taps the scanner icon even though it is hidden, since no licence is granted.
                TapScanner(page);
                WaitForMessage(page, "Thank you, Anna. You are signed in for your " + Time(9, 0) + " appointment.");
            }
            finally { Camera.Clear(); }
        }

        [Fact]
        public void After_training_on_the_patients_faces_a_face_is_recognised_confirmed_signed_in_and_kept_for_training()
        {
            PatientSignInPage page = OpenKiosk(MainStreet);
            var vm = (PatientSignInViewModel)page.BindingContext;
            // Training faces for both patients go into the store before the algorithm switch, so
            // the training sees both of them.
            AddTrainingFace(Ben, Face(1));
            AddTrainingFace(Anna, Face(2));
            try
            {
                // The switch is confirmed by the toast that follows.
                UI.Run(() => vm.SelectedFaceAlgorithm(vm.FaceAlgorithms.Single(a => a.Title == "Fisher")));
                UI.WaitForToast(page, "Successfully switched to Fisher");

                // This is Ben's seed-1 face, 40 grey levels lighter, so recognition has to cope
                // with a change in lighting.
                UI.Run(() => vm.RecognizePatientFace(Face(1, brighter: 40)));
                ConfirmPopup asked = UI.WaitFind<ConfirmPopup>(page, p => p.Title == "Are you?");
                Assert.Equal("Ben Berg", UI.Run(() => asked.Message));
                UI.Click(asked, Ok);
                WaitForMessage(page, "Thank you, Ben. You are signed in for your " + Time(10, 30) + " appointment.");
                UI.WaitFor(() => Listed(page).SequenceEqual(new[] { "Anna Berg|" + Time(9, 0) }), "Ben gone from the list");
                // Confirming the match adds the face to Ben's training set, taking it from one
                // face to two.
                UI.WaitFor(() => TrainingFaces(Ben) == 2, "the recognised face added to Ben's training faces");
            }
            finally
            {
                // Clears the training faces even when the test fails, so other tests start with
                // none.
                lock (_app.Store.Sync)
                    _app.Store.Rows("FaceTrainingImages").Clear();
            }
        }

        [Fact]
        public void Staff_scan_a_patients_badge_from_the_menu_and_the_scan_is_recorded()
        {
            HomePage home = _app.ReachHome();
            // The feature is off without a licence, yet the menu route below still runs the scan.
            Assert.False(UI.Run(() => Program.FeatureSupported(enumAppFeature.ScanPatientBadge)));
            try
            {
                Camera.ShowQrCode(Convert.ToBase64String(Guid.Parse(Ben).ToByteArray()));
                // As this test shows, a menu item with no target type is the entry that starts the
                // badge scan.
                UI.Run(() => HamburgerMenu.mdp.NavigateTo(new MenuItem { TargetType = null }));
                UI.WaitForToast(home, Strings.scan_badge_success);
                // The recorded scan must carry both Ben's patient ID and the employee ID.
                Assert.Contains(BadgeScans(), s => Rows(s["PatientID"], Ben) && Rows(s["EmployeeID"], "{E0000000-0000-0000-0000-000000000001}"));
            }
            finally { Camera.Clear(); }
        }

        [Fact]
        public void The_checks_a_wrong_birthday_a_patient_already_signed_in_an_unreadable_QR_code_and_an_unknown_badge()
        {
            // From the list: the page compares the birthday itself; the server then finds an
            // appointment signed in meanwhile (at another kiosk).
            PatientSignInPage page = OpenKiosk(MainStreet);
            // September 29 is one day off Ben's accepted birthday. On the list path the page
            // refuses it itself, so the appointment stays unsigned.
            Pick(page, "Ben Berg", 9, 29);
            WaitForMessage(page, Strings.error_incorrect_bday_psignin);
            Assert.Null(Appointment("{F0000000-0000-0000-0000-000000000002}")["SignedIn"]);
            // Marks Anna's appointment as signed in directly in the store, as another kiosk would.
            lock (_app.Store.Sync)
                Appointment("{F0000000-0000-0000-0000-000000000001}")["SignedIn"] = DateTime.Now.ToString("s");
            // The birthday given is accepted, so the refusal that follows comes from the server
            // finding her already signed in.
            Pick(page, "Anna Berg", 4, 12);
            WaitForMessage(page, string.Format(Strings.lbl_already_signedin, "Anna Berg"));

            // Typed: the server checks the birthday; a code that is no patient's ID can't be read.
            page = OpenKiosk(Westside);
            TypeName(page, "David Diaz");
            // December 25 against the accepted December 24, this time checked by the server.
            Birthday(page, "David Diaz", 12, 25);
            WaitForMessage(page, Strings.error_incorrect_bday_psignin);
            Assert.Null(Appointment("{F0000000-0000-0000-0000-000000000005}")["SignedIn"]);
            try
            {
                // This text is not the Base64 of any patient's GUID.
                Camera.ShowQrCode("PATIENT-7");
                TapScanner(page);
                WaitForMessage(page, Strings.error_incorrect_qrcode);

                // A badge that names no patient is refused and not recorded.
                HomePage home = _app.ReachHome();
                // Counts the scans before and after, so a refused badge is shown to add no row.
                int scans = BadgeScans().Length;
                UI.Run(() => HamburgerMenu.mdp.NavigateTo(new MenuItem { TargetType = null }));
                UI.WaitForToast(home, Strings.qr_scan_invalid);
                Assert.Equal(scans, BadgeScans().Length);
            }
            finally { Camera.Clear(); }
        }

        // --- the way in: where the side menu's "Patient sign-in" entry leads, behind its licence ---

        /// <summary>
        /// A fresh day at the practice (nobody signed in, on the server or in the kiosk's record),
        /// the kiosk opened as the menu opens it, its phone warning and location choice answered,
        /// and its exit reminder confirmed.
        /// </summary>
        PatientSignInPage OpenKiosk(string location)
        {
            // Reaches the home page first, so the menu route below starts from a known screen.
            _app.ReachHome();
            Assert.False(UI.Run(() => Program.FeatureSupported(enumAppFeature.PatientSignIn)));
            lock (_app.Store.Sync)
                foreach (JsonObject appointment in _app.Store.Rows("Appointments"))
                    appointment.Remove("SignedIn");
            // Clears the kiosk's own record of sign-ins as well as the server's, because either
            // one could hide a patient.
            UI.Run(() => Program.GetCache().ClearPatientSignInCache());
            UI.Run(() => HamburgerMenu.mdp.NavigateTo(new MenuItem { TargetType = typeof(PatientSignInPage) }));
            PatientSignInPage page = UI.WaitForPage<PatientSignInPage>();
            // The popups come in this order: phone warning, location choice, then exit reminder.
            // Answer waits for each one to close before the next is sought.
            Answer<NotificationPopup>(page, p => p.Title == Strings.notification_warning_title, p => UI.Click(p, Ok));
            Answer<ChooseLocationPopup>(page, p => true, p => UI.Select<Location>(p, l => l.Name == location));
            Answer<NotificationPopup>(page, p => p.Title == Strings.notification_reminder_title, p => UI.Click(p, Ok));
            var vm = (PatientSignInViewModel)page.BindingContext;
            // The kiosk is ready once it is no longer busy and shows either the keyboard or a
            // non-empty patient list.
            UI.WaitFor(() => !vm.IsPageBusy && (vm.KeyboardVis || vm.PatientListVis && vm.PatientListSource.Count > 0), "the kiosk set up");
            return page;
        }

        /// <summary>Answers the popup the page shows and, as a person would, waits until it has closed.</summary>
        static void Answer<T>(Page page, Func<T, bool> match, Action<T> answer) where T : View
        {
            T popup = UI.WaitFind(page, match);
            answer(popup);
            // Waits until the popup has left the tree, so the next search cannot find a popup that
            // is still closing.
            UI.WaitFor(() => !UI.Tree(page).Contains(popup), typeof(T).Name + " closed");
        }

        static string[] Listed(PatientSignInPage page) => UI.Run(() =>
        {
            ListView list = UI.Find<ListView>(page);
            // Rebuilds each item's cell and joins its labels with "|".
            return list.ItemsSource.Cast<object>()
                .Select(item => string.Join("|", UI.Tree(((ViewCell)UI.Cell(list, i => i == item)).View).OfType<Label>().Select(l => l.Text))).ToArray();
        });

        /// <summary>A tap on the patient's row, then the birthday asked for.</summary>
        static void Pick(PatientSignInPage page, string patient, int month, int day)
        {
            UI.Select<PatientSignInItem>(page, i => i.Title == patient);
            Birthday(page, patient, month, day);
        }

        /// <summary>The popup asking the patient's birthday: month (its buttons in calendar order), day, Okay.</summary>
        static void Birthday(PatientSignInPage page, string patient, int month, int day) =>
            Answer<PatientSignInPopup>(page, p => UI.Texts(p).Contains(string.Format(Strings.lbl_prompt_birthday, patient)), popup =>
            {
                // The month buttons are the popup's ExtendedButtons in calendar order, so month 1
                // is the first one. The popup itself is matched by the prompt that names the
                // patient.
                UI.Click(UI.Run(() => UI.Tree(popup).OfType<ExtendedButton>().ElementAt(month - 1)));
                // The day button is found by its number text.
                UI.Click(popup, day.ToString());
                UI.Click(popup, Strings.btn_okay);
            });

        static void TypeName(PatientSignInPage page, string name)
        {
            BorderedEntry entry = UI.Find<BorderedEntry>(page);
            UI.Type(entry, name);
            // Completing the entry submits the typed name.
            UI.Complete(entry);
        }

        static void TapScanner(PatientSignInPage page)
        {
            Image scanner = UI.Find<Image>(page, i => (i.Source as FileImageSource)?.File == "qrcode.png");
            // Asserts that the icon is hidden, so a licence change that shows it would be noticed.
            Assert.False(UI.Run(() => scanner.IsVisible));
            UI.Tap(scanner);
        }

        /// <summary>Waits for the kiosk's full-screen message to hold this line.</summary>
        static void WaitForMessage(PatientSignInPage page, string line) =>
            UI.WaitFor(() => UI.Texts(page).Any(t => t.Split("\n\n").Contains(line)), "the message \"" + line + "\" (shown: " + string.Join(" | ", UI.Texts(page)) + ")");

        /// <summary>
        /// Today's date plus the hour and minute, formatted "h:mm tt" in the current culture; for
        /// example, 10, 30 gives "10:30 AM" under US English.
        /// </summary>
        static string Time(int hour, int minute) => DateTime.Today.AddHours(hour).AddMinutes(minute).ToString("h:mm tt");

        /// <summary>
        /// IDs are compared by OceanServer.Rows.Same rather than by string equality.
        /// </summary>
        static bool Rows(JsonNode value, string id) => OceanServer.Rows.Same(value, id);

        JsonObject Appointment(string id)
        {
            // Single throws unless exactly one appointment has this ID.
            lock (_app.Store.Sync)
                return _app.Store.Rows("Appointments").Single(a => Rows(a["AppointmentID"], id));
        }

        JsonObject[] BadgeScans()
        {
            // ToArray copies the rows inside the lock, so callers can enumerate them after the
            // lock is released.
            lock (_app.Store.Sync)
                return _app.Store.Rows("BadgeScans").ToArray();
        }

        void AddTrainingFace(string patient, byte[] face)
        {
            // The image bytes go into the row as a JSON value.
            lock (_app.Store.Sync)
                _app.Store.Rows("FaceTrainingImages").Add(new JsonObject { ["PatientID"] = patient, ["Bytes"] = JsonValue.Create(face) });
        }

        int TrainingFaces(string patient)
        {
            lock (_app.Store.Sync)
                return _app.Store.Rows("FaceTrainingImages").Count(i => Rows(i["PatientID"], patient));
        }

        /// <summary>A made-up face: 8x8 grey patches drawn from the seed, lighter by brighter.</summary>
        static byte[] Face(int seed, int brighter = 0)
        {
            // A fixed seed gives the same patch pattern on every run, so Face(1) and Face(1,
            // brighter: 40) differ only in brightness.
            var random = new Random(seed);
            using var bitmap = new SKBitmap(128, 128);
            using (var canvas = new SKCanvas(bitmap))
                for (int i = 0; i < 64; i++)
                {
                    // Each grey is a value from 0 to 199 plus brighter, capped at 255 so that the
                    // byte cast cannot wrap.
                    byte grey = (byte)Math.Min(255, random.Next(200) + brighter);
                    // The 64 patches of 16x16 tile the 128x128 image in rows of eight; for
                    // example, i = 9 gives x = 16 and y = 16.
                    canvas.DrawRect(i % 8 * 16, i / 8 * 16, 16, 16, new SKPaint { Color = new SKColor(grey, grey, grey) });
                }
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }
    }
}
