/*
 * Works with patient documents after a real log-in: browsing folders, previewing and sharing
 * files, signing PDF forms and uploading picked files. Each test reaches a patient's DocumentsPage
 * through OpenDocuments, moves through folders with Open, and then checks the view model, the
 * Android intents printed to output and the server store's Documents rows. FileChooser queues
 * files for the next chooser opened by the add button, so every use of it is followed by Clear in
 * a finally block to keep them from reaching later tests. Signing goes through the previewer's
 * signature pad, and the signed copy is read back with PdfPig.
 */
using System;
using System.IO;
using System.Linq;
using Acr.XamForms.SignaturePad;
using MineVik.DataModel.Core.Documents;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using NControl.Controls;
using Xamarin.Forms;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The document jobs, after a real log-in. The server grants no licence, so the profile hides
    /// its Documents option: each job starts from the DocumentsPage that option's row opens.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DocumentJobTests
    {
        /// <summary>
        /// Shared collection fixture; its Store gives the server-side Documents rows that the tests
        /// read back.
        /// </summary>
        readonly AppFixture _app;
        public DocumentJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void Browsing_a_patients_folders_opens_a_file_in_the_previewer_and_shares_it()
        {
            DocumentsPage page = OpenDocuments("Berg, Anna");
            // Items are listed as a type letter plus name: D for a folder, F for a file.
            Assert.Equal(new[] { "D Consents", "D Letters" }, Items(page));

            FilePreviewerPage preview = OpenFile(page, "Consents", "Treatment Consent.pdf");
            var vm = (DocumentsViewModel)preview.BindingContext;
            // The previewer's Path stays null until the file has been written locally, so WaitFor
            // polls until it is set.
            string shown = UI.WaitFor(() => UI.Find<WebViewFilePreviewer>(preview).Path, "the file shown");
            // The bytes shown must equal the stored row's base64 Content for the same path.
            Assert.Equal(Stored("Consents\\Treatment Consent.pdf"), File.ReadAllBytes(shown));
            Assert.False(UI.Run(() => vm.PDFNeedsSignature));

            // The share button is the parent of the share SVG icon; Output.Printed captures the
            // INTENT lines written while it is tapped.
            string[] printed = Output.Printed(() => UI.Tap(UI.Run(() => (View)UI.Find<SvgImage>(preview, i => i.SvgResource.EndsWith("share_android.svg")).Parent)), "INTENT");
            // Sharing must print a chooser wrapping a SEND intent with the PDF MIME type and a
            // content URI built from the provider root plus the local path.
            Assert.Equal("INTENT android.intent.action.CHOOSER android.intent.action.SEND application/pdf content://com.minevik.droid.provider/root" + shown, printed.Single(l => l.StartsWith("INTENT")));
        }

        [Fact]
        public void Signing_a_form_as_staff_fills_every_slot_and_uploads_the_signed_copy_beside_it()
        {
            DocumentsPage page = OpenDocuments("Berg, Anna");
            FilePreviewerPage preview = OpenFile(page, "Consents", "Photo Release.pdf");
            var vm = (DocumentsViewModel)preview.BindingContext;
            // Waits until the form's signature slots have been found and the sign button is fully
            // opaque.
            UI.WaitFor(() => vm.PDFNeedsSignature && vm.SignBtnOpacity == 1, "the form's signature slots");

            UI.Tap(Button(preview, "signature.svg"));
            UI.Click(UI.WaitFind<SignModeSelectionPopup>(preview), Strings.okay_confirm);
            Sign(preview, Strings.lbl_signer_patient);
            // The next Sign call waits for the staff slot, so this tap on the button whose view is
            // turned 180 degrees is what moves the pad on to that slot.
            UI.Tap(UI.Find<ViewButton>(preview, b => b.View?.Rotation == 180));
            Sign(preview, Strings.lbl_signer_staff);
            UI.Tap(UI.Find<Label>(preview, l => l.Text == "DONE"));
            // The three-option popup labels its buttons in upper case, so the save text is
            // upper-cased to match.
            UI.Click(UI.WaitFind<ThreeOptionPopup>(preview), Strings.btn_save.ToUpper());

            UI.WaitForPage<DocumentsPage>();
            // The signed copy is saved next to the original with a _Signed suffix and shows up in
            // the folder listing.
            UI.WaitFor(() => Items(page).Contains("F Photo Release_Signed.pdf"), "the signed copy listed");
            var row = _app.Store.Rows("Documents").Single(d => (string)d["Path"] == "Consents\\Photo Release_Signed.pdf");
            Assert.Equal("PAT", (string)row["RecordType"]);
            using var signed = UglyToad.PdfPig.PdfDocument.Open(Convert.FromBase64String((string)row["Content"]));
            // Page 1 of the uploaded copy carries two images, one for each signed slot.
            Assert.Equal(2, signed.GetPage(1).GetImages().Count());
            // No provider signature is still required in the uploaded copy.
            Assert.Empty(new global::MineVik.MobileShared.Android.PDFUtility().GetRequiredSignatures(new MemoryStream(Convert.FromBase64String((string)row["Content"])), SignerRole.Provider));
        }

        [Fact]
        public void Files_picked_are_uploaded_into_the_open_folder_and_ones_left_unsent_are_offered_after_unlocking()
        {
            DocumentsPage page = OpenDocuments("Berg, Anna");
            Open(page, "Letters");
            UI.WaitFor(() => Items(page).Contains("F Welcome Letter.txt"), "the Letters folder");
            byte[] photo = Photo();
            // The two queued files are returned by the chooser the next tap on the add button
            // opens.
            FileChooser.Pick("smile.jpg", photo);
            FileChooser.Pick("notes.txt", System.Text.Encoding.UTF8.GetBytes("Brings a retainer case."));
            Assert.False(UI.Run(() => Button(page, "add.svg").IsVisible)); // UploadingDocuments is not licensed: tapped as shown
            try
            {
                string[] printed = Output.Printed(() => UI.Tap(Button(page, "add.svg")), "INTENT");
                // The add button must open a chooser for GET_CONTENT of any type.
                Assert.Contains("INTENT android.intent.action.CHOOSER android.intent.action.GET_CONTENT */*", printed);
                // Both files must be offered and checked before Send is tapped.
                Send(Offered(2));
            }
            finally { FileChooser.Clear(); }
            UI.WaitForPage<DocumentsPage>();
            UI.WaitFor(() => Items(page).Contains("F notes.txt") && Items(page).Contains("F smile.jpg"), "the uploaded files listed");
            // The stored photo is byte-for-byte the picked JPEG, filed under the open Letters
            // folder.
            Assert.Equal(photo, Stored("Letters\\smile.jpg"));

            // Picked, then the app is left before sending: the files are offered after unlocking,
            // for a patient to pick, into whose top folder they go.
            FileChooser.Pick("xray.png", photo);
            try { Output.Printed(() => UI.Tap(Button(page, "add.svg")), "INTENT"); }
            finally { FileChooser.Clear(); }
            // The file is offered but not sent; SendStart then takes the app through its start,
            // which locks it behind the passcode.
            Offered(1);
            UI.Run(() => _app.App.SendStart());
            PasscodePage unlock = UI.WaitForPage<PasscodePage>();
            foreach (char digit in "1234")
                UI.Click(unlock, digit.ToString());
            ShareMediaPage patients = UI.WaitForPage<ShareMediaPage>();
            var search = (PatientSearchViewModel)patients.BindingContext;
            var bar = UI.Find<BaseSearchBar>(patients);
            // Setting the bar's text alone does not search; pressing its search button runs the
            // patient search.
            UI.Run(() => { bar.Text = "Diaz, Clara"; bar.OnSearchButtonPressed(); });
            // Results count only once a non-history item is listed.
            UI.WaitFor(() => search.ItemsSource.Any(i => !i.IsHistory), "search results");
            UI.Run(() => UI.Find<ListView>(patients).SelectedItem = search.ItemsSource[0]);
            Send(Offered(1));
            UI.WaitForPage<HomePage>();
            // The x-ray lands at the top level (no folder in its Path) under Clara's record ID,
            // with record type PAT.
            UI.WaitFor(() => _app.Store.Rows("Documents").Any(d => (string)d["Path"] == "xray.png" && (string)d["RecordID"] == "{A0000000-0000-0000-0000-000000000003}" && (string)d["RecordType"] == "PAT"), "Clara's x-ray stored");
        }

        [Fact]
        public void The_checks_on_input_unsigned_slots_no_file_picked_none_checked_and_no_documents()
        {
            // Done with no slot signed offers no save.
            DocumentsPage page = OpenDocuments("Berg, Anna");
            FilePreviewerPage preview = OpenFile(page, "Consents", "Photo Release.pdf");
            var signing = (DocumentsViewModel)preview.BindingContext;
            UI.WaitFor(() => signing.PDFNeedsSignature, "the form's signature slots");
            UI.Tap(Button(preview, "signature.svg"));
            UI.Click(UI.WaitFind<SignModeSelectionPopup>(preview), Strings.okay_confirm);
            UI.WaitFor(() => signing.SignerName == Strings.lbl_signer_patient, "the pad open");
            // Pressing DONE with no slot signed must bring the no-change prompt instead of the
            // save choice.
            UI.Tap(UI.Find<Label>(preview, l => l.Text == "DONE"));
            var prompt = UI.WaitFind<ConfirmPopup>(preview);
            Assert.Contains(Strings.label_save_signed_doc_no_change_prompt, UI.Texts(prompt));
            Assert.Null(UI.Find<ThreeOptionPopup>(preview));
            UI.Click(prompt, Strings.btn_exit.ToUpper());
            Loaded(UI.WaitForPage<DocumentsPage>());

            // Leaving the chooser uploads nothing; files offered but all unchecked are not sent.
            Output.Printed(() => UI.Tap(Button(page, "add.svg")), "INTENT");
            UI.Run(() => 0);
            UI.Run(() => 0);
            Assert.IsType<DocumentsPage>(UI.Current);
            FileChooser.Pick("scan.png", Photo());
            try { Output.Printed(() => UI.Tap(Button(page, "add.svg")), "INTENT"); }
            finally { FileChooser.Clear(); }
            ShareMediaDocumentsPage share = Offered(1);
            // Selecting the one checked item unchecks it, so Send has nothing to send and shows
            // the select-documents toast.
            UI.Select<global::MineVik.MobileShared.Models.SelectableItem>(share, i => i.IsSelected);
            Send(share);
            UI.WaitForToast(share, Strings.label_select_documents_share);

            // Closing the share page drops the offered files.
            UI.Tap(UI.Run(() => (View)UI.Find<CrossIcon>(share).Parent));
            UI.Click(UI.WaitFind<ConfirmPopup>(share), Strings.confirm.ToUpper());
            UI.WaitForPage<DocumentsPage>();
            Assert.Empty(UI.Run(() => DependencyService.Get<global::MineVik.MineVik.Interfaces.ISharedMedia>().GetSharedListDirectoryContents()));

            // A patient with no documents sees the empty state.
            UI.Run(() => page.Navigation.PopToRootAsync());
            // Ben's profile is reached from the home page that PopToRootAsync returns to.
            DocumentsPage empty = OpenDocuments("Berg, Ben", UI.WaitForPage<HomePage>());
            Assert.Contains(Strings.no_documents, UI.Texts(empty));
            Assert.False(UI.Run(() => ((DocumentsViewModel)empty.BindingContext).HasDocuments || UI.Find<ListView>(empty).IsVisible));
            // Even after all these steps, scan.png must never appear in the store.
            Assert.DoesNotContain(_app.Store.Rows("Documents"), d => ((string)d["Path"]).EndsWith("scan.png"));
        }

        // --- the way in: the profile's Documents row, then folders and files ---

        DocumentsPage OpenDocuments(string patient, HomePage home = null)
        {
            // home is passed through to OpenPatientProfile; null is allowed.
            PatientProfilePage profile = _app.OpenPatientProfile(patient, home);
            // The lambda returns the Documents label's parent row, or null until the label exists,
            // so WaitFor keeps polling until then.
            UI.Tap(UI.WaitFor(() => (View)UI.Find<Label>(UI.Find<PatientOptionsCard>(profile), l => l.Text == Strings.op_documents)?.Parent, "the Documents row"));
            DocumentsPage page = UI.WaitForPage<DocumentsPage>();
            Loaded(page);
            return page;
        }

        /// <summary>
        /// A folder's listing is complete once IsContentBusy turns false.
        /// </summary>
        static DocumentsViewModel Loaded(DocumentsPage page)
        {
            var vm = (DocumentsViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "the folder listed");
            return vm;
        }

        /// <summary>
        /// Formats each item as its type and name joined by a space, for example 'F notes.txt'.
        /// </summary>
        static string[] Items(DocumentsPage page) =>
            UI.Run(() => ((DocumentsViewModel)page.BindingContext).ItemsSource.Select(i => i.Type + " " + i.Name).ToArray());

        static void Open(DocumentsPage page, string name) =>
            UI.Select<IDocumentItem>(page, i => i.Name == name);

        FilePreviewerPage OpenFile(DocumentsPage page, string folder, string file)
        {
            Open(page, folder);
            // The folder's listing loads asynchronously, so the file must appear before it can be
            // selected.
            UI.WaitFor(() => Items(page).Contains("F " + file), file + " listed");
            Open(page, file);
            return UI.WaitForPage<FilePreviewerPage>();
        }

        // --- signing, files ---

        /// <summary>Draws a stroke on the pad for the slot the signer label names, once the pad is open for it.</summary>
        static void Sign(FilePreviewerPage preview, string signer)
        {
            var vm = (DocumentsViewModel)preview.BindingContext;
            var pad = UI.Find<SignaturePadView>(preview);
            // Draws only once the pad is enabled for this signer and its container has slid fully
            // into view (TranslationY 0).
            UI.WaitFor(() => vm.SignerName == signer && pad.IsEnabled && ((VisualElement)pad.Parent.Parent).TranslationY == 0, "the pad open for " + signer);
            // Loads one fixed stroke of three points, closed with DrawPoint.Empty.
            UI.Run(() => pad.LoadDrawPoints(new[] { new DrawPoint(10, 40), new DrawPoint(60, 10), new DrawPoint(120, 45), DrawPoint.Empty }));
            // The stroke counts as kept once the view model returns draw points.
            UI.WaitFor(() => vm.GetDrawPoints() != null, signer + "'s signature kept");
        }

        /// <summary>The round button that shows this icon.</summary>
        static ViewButton Button(Page page, string icon) =>
            UI.Find<ViewButton>(page, b => (b.View as SvgImage)?.SvgResource?.EndsWith(icon) == true);

        /// <summary>The share page, once it offers this many files, all checked.</summary>
        static ShareMediaDocumentsPage Offered(int count)
        {
            ShareMediaDocumentsPage share = UI.WaitForPage<ShareMediaDocumentsPage>();
            var vm = (ShareMediaViewModel)share.BindingContext;
            // Both the number offered and the number checked must equal count.
            UI.WaitFor(() => vm.ShareItemCount == count && vm.ShareItemSelectedCount == count, count + " files offered, checked");
            return share;
        }

        static void Send(ShareMediaDocumentsPage share) =>
            UI.Tap(UI.Run(() => (View)UI.Find<Image>(share, i => (i.Source as FileImageSource)?.File == "baseline_send.png").Parent));

        static byte[] Photo()
        {
            // Encodes a 32x32 teal bitmap as a quality-90 JPEG, so the uploads carry real image
            // bytes.
            using var bitmap = new SkiaSharp.SKBitmap(32, 32);
            bitmap.Erase(SkiaSharp.SKColors.Teal);
            using var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
            return data.ToArray();
        }

        byte[] Stored(string path) =>
            Convert.FromBase64String((string)_app.Store.Rows("Documents").First(d => (string)d["Path"] == path)["Content"]);
    }
}
