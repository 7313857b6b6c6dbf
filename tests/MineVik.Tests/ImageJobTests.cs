/*
 * xUnit tests that drive the patient image pages of the running app through the UI harness and
 * compare what they show with the rows in `_app.Store` and the pictures from `OceanServer.Images`.
 * Each test starts from a patient profile opened by the shared `AppFixture`, reaches a page by a
 * tap or by `BaseContentPage.NavigateToPage`, and waits for the view model's busy flags to clear
 * before it asserts. The helpers at the end turn the pages into plain values: image types,
 * "type@column,row" slot strings, table lines and centre-pixel colours. Because the collection
 * shares one fixture, a test that changes app state, such as the culture or the camera folder,
 * puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Graphics.Drawables;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Android;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using NControl.Controls;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using Ok = MineVik.MobileShared.Resources.Strings;
using Resource = MineVik.MineVik.Droid.Resource;

namespace MineVik.Tests
{
    /// <summary>
    /// The patient image jobs, after a real log-in. The profile picture opens the gallery and the
    /// "Superimpose" option the side-by-side page; capture and ceph tracing are licensed (the server
    /// grants none), so their pages are opened as the gallery would open them. The capture-session
    /// seat is refused too; behind it the test does what a granted seat starts.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ImageJobTests
    {
        /// <summary>
        /// Timepoint ID in braces form. `StoredTypes` matches it against the store's `TimepointID`
        /// column through `OceanServer.Images.SameID`, not by string equality.
        /// </summary>
        const string AnnaInitial = "{7A000000-0000-0000-0000-000000000001}";
        /// <summary>
        /// Shared by every test in the collection, so a page or setting left changed here is seen
        /// by the next test.
        /// </summary>
        readonly AppFixture _app;
        public ImageJobTests(AppFixture app) { _app = app; }

        /// <summary>
        /// The drop-down labels use `Date`, so the expected texts follow the app's short date
        /// pattern whatever culture the test thread has.
        /// </summary>
        [Fact]
        public void The_gallery_shows_a_timepoints_images_by_layout_and_a_tapped_image_opens_in_the_viewer()
        {
            // `OpenGallery` returns only after the gallery's images have loaded, so the assertions
            // below read a settled view model.
            PatientImagesPage page = OpenGallery(_app.OpenPatientProfile("Berg, Anna"));
            var vm = (PatientImagesViewModel)page.BindingContext;
            // The first drop-down shows the selected timepoint and the second the layout choice,
            // which starts at the all-images entry.
            Assert.Equal(new[] { Date(2024, 1, 20) + " - Initial Records", "<" + Strings.btn_all_images + ">" }, UI.Run(() => UI.Tree(page).OfType<DropDownButton>().Select(d => d.Text).ToArray()));
            // `StoredTypes` sorts by type, so this also asserts that the gallery lists the
            // timepoint's images in ascending type order.
            Assert.Equal(StoredTypes(AnnaInitial), Types(vm));
            // One grid child for each of the seven images of the initial timepoint.
            Assert.Equal(7, UI.Run(() => UI.Find<WrapLayout>(UI.Find<PatientImagesGrid>(page)).Children.Count));
            // Thumbnails are the server's pictures scaled to the thumbnail size, one colour a type.
            Assert.Equal(7, UI.Run(() => vm.ImagesItemsSource.Select(i => Centre(i.ThumbImage)).Distinct().Count()));

            // A traced image opens the plain viewer: ceph tracing is not licensed.
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.CommandParameter is IPatientTimepointImage i && i.ImageInfo.ImageType == 31))));
            // The viewer page carries the tapped image in its `image` field, so checking its type
            // shows that the tap passed the right item.
            Assert.Equal(31, UI.WaitForPage<PatientImageGalleryPage>().image.ImageInfo.ImageType);
            // Back to the gallery, so the layout and timepoint picks below start from the same
            // page and view model.
            UI.Run(() => page.Navigation.PopAsync());
            UI.WaitForPage<PatientImagesPage>();

            // The intraoral layout places the timepoint's intraoral images in its slots.
            Pick<ChooseImageLayoutPopup>(page, 1, () => vm.ImageLayoutItemsSource.First(l => l.Name == "Intraoral"));
            // Waiting on both flags makes sure the all-images grid has been swapped for the layout
            // before `Slots` reads the absolute layout.
            UI.WaitFor(() => vm.ImageLayoutVisible && !vm.AllImagesGridVisible, "the layout shown");
            // Each slot string is the type and the bounds divided by the slot size. For example, X
            // = 0 and Y = 200 with a 200-square slot gives "@0,1".
            Assert.Equal(new[] { "20@0,1", "21@1,1", "22@2,1" }, Slots(page, vm));

            // Another timepoint: the layout is drawn again with its images.
            Pick<ChooseTimepointPopup>(page, 0, () => vm.TimepointItemsSource.First(t => t.Description == "Progress"));
            // The redraw is asynchronous. Waiting until exactly one slot is filled keeps the next
            // assertion from reading the previous timepoint's three slots.
            UI.WaitFor(() => vm.TimepointSelection == Date(2025, 3, 12) + " - Progress" && !vm.IsContentBusy && Slots(page, vm).Length == 1, "the progress images");
            Assert.Equal(new[] { "21@1,1" }, Slots(page, vm));
            // The layout choice stays on "Intraoral" across the timepoint change.
            Assert.Equal(new[] { Date(2025, 3, 12) + " - Progress", "Intraoral" }, UI.Run(() => UI.Tree(page).OfType<DropDownButton>().Select(d => d.Text).ToArray()));
            // The view model's list holds all of the progress timepoint's images, including type
            // 10, which has no intraoral slot.
            Assert.Equal(new[] { 10, 21 }, Types(vm));
        }

        [Fact]
        public void The_viewer_shows_the_servers_picture_of_the_tapped_image_and_a_swipe_the_next_one()
        {
            (IPatientTimepointImage[] images, Android.Views.View viewer) = OpenViewerOnTheThirdImage();
            // Two image views on the renderer's native layout. `Shows` is true for the primary one
            // once the helper returns.
            TouchImageView first = UI.Run(() => viewer.FindViewById<TouchImageView>(Resource.Id.imgImageViewer));
            TouchImageView second = UI.Run(() => viewer.FindViewById<TouchImageView>(Resource.Id.imgImageViewer_Secondary));

            // A swipe to the left brings in the next image.
            UI.Run(() =>
            {
                // The finger goes down at x = 900 and comes up at x = 100, an 800-pixel move to
                // the left, which reads as a swipe to the next image.
                first.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, new[] { 900f }, new[] { 1200f }));
                first.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, new[] { 100f }, new[] { 1200f }));
            });
            // After the swipe the secondary view holds image index 3 and the primary view is gone,
            // so the two views swap roles on each swipe.
            UI.WaitFor(() => Shows(second, images[3]) && first.Visibility == Android.Views.ViewStates.Gone, "the next image");
        }

        [Fact]
        public void Two_swipes_back_in_the_viewer_show_the_image_two_before_the_tapped_one()
        {
            (IPatientTimepointImage[] images, Android.Views.View viewer) = OpenViewerOnTheThirdImage();
            // Only the primary view is watched: after two backward swipes it holds the image
            // again.
            TouchImageView first = UI.Run(() => viewer.FindViewById<TouchImageView>(Resource.Id.imgImageViewer));

            // Two swipes to the right while the next image still loads in the background.
            UI.Run(() =>
            {
                // Both swipes are sent in one `UI.Run` with no wait between them. From index 2,
                // two moves back land on index 0.
                for (int i = 0; i < 2; i++)
                {
                    // Down at x = 100 and up at x = 900 is a move to the right, the backward
                    // direction.
                    first.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, new[] { 100f }, new[] { 1200f }));
                    first.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, new[] { 900f }, new[] { 1200f }));
                }
            });
            UI.WaitFor(() => Shows(first, images[0]), "the image two before");
        }

        [Fact]
        public void Capture_is_refused_a_licence_seat_and_behind_it_a_photo_goes_to_a_new_timepoint_and_into_the_gallery()
        {
            PatientProfilePage profile = _app.OpenPatientProfile("Diaz, Clara");
            PatientImagesPage gallery = OpenGallery(profile);
            // No camera icon: the gallery hides its capture button without the licence, hence the
            // direct navigation below.
            Assert.Null(UI.Find<Image>(gallery, i => (i.Source as FileImageSource)?.File == "ic_camera_white.png"));
            // What the gallery's camera button (shown with the capture licence) opens.
            var listed = (PatientImagesViewModel)gallery.BindingContext;
            // Same arguments as the gallery's button: the patient ID, the gallery's timepoint list
            // and its selected timepoint ID.
            UI.Run(() => BaseContentPage.NavigateToPage(gallery.Navigation, typeof(ImageCapturePage), profile.EntityID, listed.TimepointItemsSource, listed.SelectedTimepointId));
            ImageCapturePage page = UI.WaitForPage<ImageCapturePage>();
            var vm = (PatientImageCaptureViewModel)page.BindingContext;
            // The capture view model loads its options asynchronously, and the timepoint buttons
            // are not ready before that.
            UI.WaitFor(() => !vm.IsContentBusy, "the capture options");

            // A new timepoint, named from the server's default names.
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as SvgImage)?.SvgResource?.EndsWith("add.svg") == true)));
            var create = UI.WaitForPage<CreateTimepointPage>();
            // The name is picked from a list that the create page fills from the server's default
            // names.
            UI.Select<string>(create, n => n == "Retention Check");
            UI.Tap(UI.Find<Image>(create, i => (i.Source as FileImageSource)?.File == "save_icon_new.png"));
            UI.WaitForPage<ImageCapturePage>();
            // Null when the capture page did not switch to the new timepoint, which then makes the
            // store check below fail.
            string timepoint = UI.Run(() => vm.SelectedTimepoint.Title == "Retention Check" ? vm.SelectedTimepoint.Id : null);
            // The new timepoint reached the store under the same ID that the capture page now
            // holds.
            Assert.Contains(_app.Store.Rows("Timepoints"), t => OceanServer.Images.SameID(t["TimepointID"], timepoint) && (string)t["Description"] == "Retention Check");

            // One frontal photo: the seat it needs is refused.
            View next = Next(page);
            UI.Tap(next);
            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.image_capture_image_tab));
            UI.Select<SelectableIdItem>(page, i => i.Title == "Frontal");
            UI.Tap(next);
            var refused = UI.WaitFind<NotificationPopup>(page);
            // Only the title and message are compared. Any further texts in the popup are ignored.
            Assert.Equal(new[] { Strings.label_licenses, Strings.label_no_licenses }, UI.Texts(refused).Take(2));
            UI.Click(refused, Ok.ok);

            // Behind the seat, as a granted one goes on: the preview comes on screen (the platform
            // lays it out and makes its renderer, whose camera sees a red picture), the slots are set.
            Camera.Clear();
            try
            {
                // 480 by 640 is a portrait frame. The encoded JPEG is what the camera hands to the
                // preview.
                using (var red = new SKBitmap(480, 640))
                {
                    red.Erase(SKColors.Red);
                    // Written to the folder named by `ANDROID_CAMERA_DIR`, so this throws if the
                    // variable is unset.
                    File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("ANDROID_CAMERA_DIR"), "patient.jpg"), red.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
                }
                var preview = UI.Find<CameraPreview>(page);
                UI.Run(() =>
                {
                    // Order matters here: the preview is given bounds, then a renderer, then the
                    // capture variables are reset, and only then is the preview started.
                    preview.Layout(new Rectangle(0, 0, App.PageWidth, App.PageHeight));
                    Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(preview, Forms.Context);
                    vm.ResetImageCaptureVars();
                    preview.StartPreview();
                });
                // The button drawn with twotone_lens.svg is the shutter.
                UI.Tap(UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as SvgImage)?.SvgResource?.EndsWith("twotone_lens.svg") == true)));
                // The taken photo shows up as a visible image with a source inside the crop view.
                UI.WaitFor(() => UI.Tree(UI.Find<CropImageView>(page)).OfType<Image>().Any(i => i.IsVisible && i.Source != null), "the photo to edit");
                UI.Tap(UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as Label)?.Text == Strings.ok)));
                // Confirms the cropped photo, which moves on to the save page.
                UI.Click(UI.WaitFind<ConfirmPopup>(page), Strings.yes);
                var save = UI.WaitForPage<ImageCaptureSavePage>();
                // The save option is matched by shape: the first tappable stack with two children
                // whose first child is a label.
                UI.Tap(UI.Run(() => UI.Tree(save).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0 && s.Children.Count == 2 && s.Children[0] is Label)));
                // The upload runs in the background and ends with a notification.
                Output.Printed(() => UI.Click(UI.WaitFind<NotificationPopup>(save), Ok.ok),
                    $"NOTIFICATION \"{Strings.title_patient_image_capture}\" \"{string.Format(Strings.label_finished_upload_images, 1)}\"");
                UI.WaitForPage<PatientImagesPage>();
                // At least one image row now belongs to the new timepoint.
                Assert.Contains(_app.Store.Rows("TimepointImages"), i => OceanServer.Images.SameID(i["TimepointID"], timepoint));
            }
            finally { Camera.Clear(); }

            // The gallery opened again shows the photo in the new timepoint.
            UI.Run(() => gallery.Navigation.PopAsync());
            // Reopened from the profile so the gallery reloads from the store and does not reuse
            // the earlier view model.
            gallery = OpenGallery(UI.WaitForPage<PatientProfilePage>());
            var images = (PatientImagesViewModel)gallery.BindingContext;
            Pick<ChooseTimepointPopup>(gallery, 0, () => images.TimepointItemsSource.First(t => t.Description == "Retention Check"));
            // The thumbnail is fetched after the list is set, so the wait includes a non-null
            // thumbnail for the first item.
            UI.WaitFor(() => images.TimepointSelection.EndsWith("Retention Check") && !images.IsContentBusy && images.ImagesItemsSource?.FirstOrDefault()?.ThumbImage != null, "the captured image");
            Assert.Equal(new[] { 10 }, Types(images));
            SKColor photo = Centre(UI.Run(() => images.ImagesItemsSource[0].ThumbImage));
            // The JPEG round trip shifts colours a little, so red is checked against thresholds
            // rather than compared exactly.
            Assert.True(photo.Red > 200 && photo.Green < 60 && photo.Blue < 60, photo.ToString());
        }

        [Fact]
        public void Capture_opens_on_the_timepoint_the_gallery_shows()
        {
            PatientProfilePage profile = _app.OpenPatientProfile("Berg, Anna");
            var listed = (PatientImagesViewModel)OpenGallery(profile).BindingContext;
            // The gallery opens on the initial records timepoint, and the capture page must carry
            // that selection over.
            Assert.EndsWith("Initial Records", UI.Run(() => listed.TimepointSelection));
            // What the gallery's camera button (shown with the capture licence) opens.
            UI.Run(() => BaseContentPage.NavigateToPage(UI.Current.Navigation, typeof(ImageCapturePage), profile.EntityID, listed.TimepointItemsSource, listed.SelectedTimepointId));
            var vm = (PatientImageCaptureViewModel)UI.WaitForPage<ImageCapturePage>().BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "the capture options");
            Assert.Equal("Initial Records", UI.Run(() => vm.SelectedTimepoint.Title));
        }

        [Fact]
        public void Ceph_tracing_shows_the_servers_tracing_and_measurements_for_each_analysis()
        {
            PatientImagesPage gallery = OpenGallery(_app.OpenPatientProfile("Berg, Anna"));
            // The first image of type 31 is the one the tracing page gets.
            IPatientTimepointImage xray = UI.Run(() => ((PatientImagesViewModel)gallery.BindingContext).ImagesItemsSource.First(i => i.ImageInfo.ImageType == 31));
            UI.Run(() => BaseContentPage.NavigateToPage(gallery.Navigation, typeof(CephTracingPage), xray));
            var page = UI.WaitForPage<CephTracingPage>();
            var vm = (CephTracingViewModel)page.BindingContext;
            // Two table groups mark the Steiner tracing as loaded. Before that the group count
            // differs and the asserts would read a partial table.
            UI.WaitFor(() => !vm.IsContentBusy && vm.TableGroupSource.Count == 2, "the Steiner tracing");
            Assert.Equal("Steiner", UI.Run(() => UI.Find<DropDownButton>(page).Text));
            using (SKBitmap picture = SKBitmap.Decode(UI.Run(() => vm.ImageSource)))
                Assert.Equal(640 * picture.Height, 480 * picture.Width);
            // The tracing and measurement layers come as SVG text, so single elements are matched
            // as substrings.
            Assert.Contains("<path d=\"M180 140 L320 120 L420 260 L360 380\"", UI.Run(() => vm.SvgImageSource));
            Assert.Contains("<text x=\"430\" y=\"280\" font-family=\"Arial\" font-size=\"10\" fill=\"#C00000\">ANB 6.3</text>", UI.Run(() => vm.SvgMeasurementsSource));

            // The tap goes to the parent of the measurements icon, the view that carries the
            // gesture.
            UI.Tap(UI.Run(() => (View)UI.Find<Image>(page, i => (i.Source as FileImageSource)?.File == "measurements.png").Parent));
            UI.WaitForPage<CephMeasurementsPage>();
            // Each line is group key, title, value, norm, standard deviation and deviation mark,
            // as built by `Table`.
            Assert.Equal(new[] { "Skeletal: SNA 84.5 82 2 *", "Skeletal: SNB 78.2 80 2 *", "Skeletal: ANB 6.3 2 2 **", "Dental: U1-NA 25.1 22 3 *" }, Table(vm));
            UI.Run(() => page.Navigation.PopAsync());

            UI.WaitForPage<CephTracingPage>();
            // Opens the analysis popup from the tracing page's only drop-down.
            UI.Tap(UI.Find<DropDownButton>(page));
            UI.Select<IAvailableAnalysis>(UI.WaitFind<ChooseAnalysisPopup>(page), a => a.Name == "Ricketts");
            // The wait compares the whole table, so it only passes once the Steiner rows are
            // replaced by the single Ricketts row.
            UI.WaitFor(() => !vm.IsContentBusy && Table(vm).SequenceEqual(new[] { "Skeletal: Facial Axis 88.0 90 3.5 *" }), "the Ricketts measurements");
            Assert.Contains("<path d=\"M150 200 L450 220\"", UI.Run(() => vm.SvgImageSource));
        }

        [Fact]
        public void Ceph_measurements_keep_their_decimals_on_a_device_that_writes_a_decimal_comma()
        {
            PatientImagesPage gallery = OpenGallery(_app.OpenPatientProfile("Berg, Anna"));
            IPatientTimepointImage xray = UI.Run(() => ((PatientImagesViewModel)gallery.BindingContext).ImagesItemsSource.First(i => i.ImageInfo.ImageType == 31));
            // The app's own work, started from the main thread, takes its culture from there.
            _app.Settle();
            // Saved so the finally block can restore it for the other tests that share the
            // fixture.
            CultureInfo culture = UI.Run(() => CultureInfo.CurrentCulture);
            try
            {
                // "de-DE" writes 84.5 as "84,5", which makes the decimal separator visible in the
                // table text.
                UI.Run(() => CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE"));
                UI.Run(() => BaseContentPage.NavigateToPage(gallery.Navigation, typeof(CephTracingPage), xray));
                var vm = (CephTracingViewModel)UI.WaitForPage<CephTracingPage>().BindingContext;
                UI.WaitFor(() => !vm.IsContentBusy && vm.TableGroupSource.Count == 2, "the Steiner tracing");
                // The value keeps its decimal part with the German comma, rather than losing it.
                Assert.Equal("Skeletal: SNA 84,5 82 2 *", Table(vm)[0]);
            }
            finally
            {
                // Restored and then settled, so no work started under "de-DE" is still running
                // when the next test begins.
                UI.Run(() => CultureInfo.CurrentCulture = culture);
                _app.Settle();
            }
        }

        [Fact]
        public void Side_by_side_shows_the_first_and_last_timepoints_and_superimposes_the_two_chosen_images()
        {
            // `OpenSuperImpose` waits until both bars are fully opaque and nothing is busy.
            SuperImposePage page = OpenSuperImpose("Berg, Anna");
            var vm = (SideBySideViewModel)page.BindingContext;
            SideBar[] bars = UI.Run(() => UI.Tree(page).OfType<SideBar>().ToArray());
            Assert.Equal(new[] { Date(2024, 1, 20) + " - Initial Records", Date(2025, 3, 12) + " - Progress" }, UI.Run(() => bars.Select(b => UI.Find<DropDownButton>(b).Text).ToArray()));
            // The left side lists the first timepoint's seven images and the right side the last
            // timepoint's two.
            Assert.Equal(new[] { 7, 2 }, UI.Run(() => new[] { vm.ImagesItemsSourceLeft.Count, vm.ImagesItemsSourceRight.Count }));

            // One image is chosen on each bar, and then both containers are waited on until they
            // have a source.
            UI.Select<IPatientTimepointImage>(bars[0], i => i.ImageInfo.ImageType == 10);
            UI.Select<IPatientTimepointImage>(bars[1], i => i.ImageInfo.ImageType == 21);
            HighlightImageContainer[] shown = UI.Run(() => UI.Tree(page).OfType<HighlightImageContainer>().ToArray());
            UI.WaitFor(() => shown.All(s => s.Source != null), "both images");
            // Each side's image is the server's picture of the chosen one (the right one drawn below).
            Assert.Equal(Centre(UI.Run(() => vm.ImagesItemsSourceRight.First(i => i.ImageInfo.ImageType == 21).ThumbImage)), Centre(Bytes(shown[0].Source)));
            Assert.Equal(Centre(UI.Run(() => vm.ImagesItemsSourceLeft.First(i => i.ImageInfo.ImageType == 10).ThumbImage)), Centre(Bytes(shown[1].Source)));

            // Superimposed: the left one on top, faded with the slider; pan and zoom mode is on.
            UI.Run(() => UI.Find<Slider>(page).Value = 0.3);
            HighlightImageContainer upper = UI.Run(() => shown.Single(s => s.ImageOpacity == 0.3));
            // The upper image is the last container in tree order, the left side's.
            Assert.Same(shown.Last(), upper);
            // The pan and zoom button appears only once the page has settled, so it is waited for
            // before the click.
            UI.WaitFor(() => shown.All(s => s.Source != null) && UI.Find<Button>(page, b => b.Text == Strings.btn_pan_zoom) != null, "the page settled");
            UI.Click(page, Strings.btn_pan_zoom);
            UI.Button(page, Strings.btn_exit);
        }

        [Fact]
        public void The_checks_on_input_no_timepoints_no_timepoint_name_nothing_chosen_and_fewer_than_two_images()
        {
            // A patient without timepoints: nothing to compare, and capture starts at a new timepoint.
            SuperImposePage empty = OpenSuperImpose("Berg, Ben");
            // With no timepoints, both drop-downs keep the select prompt.
            Assert.Equal(new[] { Strings.btn_select, Strings.btn_select }, UI.Run(() => UI.Tree(empty).OfType<SideBar>().Select(b => UI.Find<DropDownButton>(b).Text).ToArray()));
            // A list with a null items source counts as zero items.
            Assert.All(UI.Run(() => UI.Tree(empty).OfType<SideBar>().Select(b => UI.Find<ListView>(b).ItemsSource?.Cast<object>().Count() ?? 0).ToArray()), n => Assert.Equal(0, n));
            UI.Run(() => empty.Navigation.PopAsync());
            var profile = UI.WaitForPage<PatientProfilePage>();
            // What the gallery's camera button (shown with the capture licence) opens for him.
            UI.Run(() => BaseContentPage.NavigateToPage(profile.Navigation, typeof(ImageCapturePage), profile.EntityID, new List<ITimepoint>(), string.Empty));
            var create = UI.WaitForPage<CreateTimepointPage>();
            // Row count before the save with no name chosen, compared after the pause.
            int timepoints = _app.Store.Rows("Timepoints").Count;
            UI.Tap(UI.Find<Image>(create, i => (i.Source as FileImageSource)?.File == "save_icon_new.png"));
            // A fixed pause, since nothing signals a refused save. After 1.5 seconds the page is
            // still current and no row has been added.
            Thread.Sleep(1500);
            Assert.Same(create, UI.Current);
            Assert.Equal(timepoints, _app.Store.Rows("Timepoints").Count);
            // Closing the create page modally returns to the capture page with no timepoint
            // chosen.
            UI.Run(() => create.Navigation.PopModalAsync());
            var capture = UI.WaitForPage<ImageCapturePage>();
            UI.Tap(Next(capture));
            // Moving on without a timepoint shows this toast.
            UI.WaitForToast(capture, "Choose a Timepoint");

            // Superimposing needs an image from each side.
            SuperImposePage page = OpenSuperImpose("Berg, Anna");
            // Only the first bar gets a selection, so the pan and zoom request has one image.
            UI.Select<IPatientTimepointImage>(UI.Find<SideBar>(page), i => i.ImageInfo.ImageType == 10);
            UI.Click(page, Strings.btn_pan_zoom);
            UI.WaitForToast(page, Strings.tm_select_two_images);
            UI.Button(page, Strings.btn_pan_zoom);
        }

        // --- the way in ---

        /// <summary>Taps the profile picture.</summary>
        static PatientImagesPage OpenGallery(PatientProfilePage profile)
        {
            // The mugshot's first child with a gesture recognizer is the tappable picture.
            UI.Tap(UI.Run(() => UI.Find<ProfileMugshotView>(profile).Children.OfType<View>().First(v => v.GestureRecognizers.Count > 0)));
            PatientImagesPage page = UI.WaitForPage<PatientImagesPage>();
            var vm = (PatientImagesViewModel)page.BindingContext;
            // The items source is null until the first load, so both conditions are checked.
            UI.WaitFor(() => !vm.IsContentBusy && vm.ImagesItemsSource != null, "the gallery");
            return page;
        }

        /// <summary>
        /// Taps Anna's third image in the gallery; the platform makes the page's renderer, the full-size
        /// viewer, which downloads the tapped image.
        /// </summary>
        (IPatientTimepointImage[], Android.Views.View) OpenViewerOnTheThirdImage()
        {
            // Opens a new gallery on each call, so each viewer test starts from its own page.
            PatientImagesPage gallery = OpenGallery(_app.OpenPatientProfile("Berg, Anna"));
            IPatientTimepointImage[] images = UI.Run(() => ((PatientImagesViewModel)gallery.BindingContext).ImagesItemsSource.ToArray());
            // Matched by reference to the third item of the list just read.
            UI.Tap(UI.Run(() => UI.Tree(gallery).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.CommandParameter == images[2]))));
            var page = UI.WaitForPage<PatientImageGalleryPage>();
            // The renderer is created by hand, so the native view and its image views can be
            // reached by resource ID.
            Android.Views.View viewer = UI.Run(() => Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(page, Forms.Context).View);
            TouchImageView first = UI.Run(() => viewer.FindViewById<TouchImageView>(Resource.Id.imgImageViewer));
            // The helper returns only after the tapped image is on screen, so swipes start from a
            // known image.
            UI.WaitFor(() => Shows(first, images[2]), "the tapped image");
            return (images, viewer);
        }

        SuperImposePage OpenSuperImpose(string name)
        {
            PatientProfilePage profile = _app.OpenPatientProfile(name);
            // The option is reached by its title label, and the tap goes to the label's parent.
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(UI.Find<PatientOptionsCard>(profile), l => l.Text == Strings.title_super_impose).Parent));
            SuperImposePage page = UI.WaitForPage<SuperImposePage>();
            var vm = (SideBySideViewModel)page.BindingContext;
            // The side bars fade in, so full opacity is part of the wait along with the three busy
            // flags.
            UI.WaitFor(() => !vm.IsContentBusy && !vm.IsLeftContentBusy && !vm.IsRightContentBusy && UI.Tree(page).OfType<SideBar>().All(b => b.Opacity == 1), "both sides");
            return page;
        }

        // --- what the pages show ---

        static string Date(int year, int month, int day) => new DateTime(year, month, day).ToString(App.Locale.DateTimeFormat.ShortDatePattern);

        /// <summary>Taps the gallery's n-th drop-down and picks the item in its popup.</summary>
        static void Pick<T>(Page page, int dropDown, Func<object> item) where T : Element
        {
            // `ElementAt` throws if the page has fewer drop-downs than the index.
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<DropDownButton>().ElementAt(dropDown)));
            T popup = UI.WaitFind<T>(page);
            // The item is computed inside `UI.Run`, after the popup has been found.
            UI.Run(() => UI.Find<ListView>(popup).SelectedItem = item());
        }

        /// <summary>
        /// Read in the view model's order, with no sorting.
        /// </summary>
        static int[] Types(PatientImagesViewModel vm) => UI.Run(() => vm.ImagesItemsSource.Select(i => i.ImageInfo.ImageType).ToArray());

        /// <summary>
        /// Sorted ascending, so comparing it with `Types` also checks the gallery's order.
        /// </summary>
        int[] StoredTypes(string timepoint) =>
            _app.Store.Rows("TimepointImages").Where(i => OceanServer.Images.SameID(i["TimepointID"], timepoint)).Select(i => (int)i["ImageType"]).OrderBy(t => t).ToArray();

        /// <summary>The layout's images as "type@column,row": each is a thumbnail placed at its slot.</summary>
        static string[] Slots(PatientImagesPage page, PatientImagesViewModel vm) => UI.Run(() =>
        {
            // The layout is the absolute layout whose parent is a stack inside a scroll view,
            // which keeps it apart from other absolute layouts on the page.
            var layout = UI.Tree(page).OfType<AbsoluteLayout>().First(a => a.Parent is StackLayout s && s.Parent is ScrollView);
            return layout.Children.OfType<Image>().Select(view =>
            {
                // `Single` throws if an image has no tap recognizer or more than one.
                var image = (IPatientTimepointImage)view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().CommandParameter;
                // Each placed image must show its own thumbnail bytes.
                Assert.Equal(image.ThumbImage, Bytes(view.Source));
                Rectangle r = AbsoluteLayout.GetLayoutBounds(view);
                // The `0` format rounds, so an X of 400 with a width of 200 gives column 2.
                return $"{image.ImageInfo.ImageType}@{r.X / r.Width:0},{r.Y / r.Height:0}";
            }).ToArray();
        });

        static string[] Table(CephTracingViewModel vm) =>
            UI.Run(() => vm.TableGroupSource.SelectMany(g => g.Select(i => $"{g.Key}: {i.Title} {i.Value} {i.Norm} {i.StdDev} {i.DevNorm}")).ToArray());

        /// <summary>
        /// Works only for a `StreamImageSource`. Any other source fails the cast. The task is
        /// waited on here, blocking until the stream is open.
        /// </summary>
        static byte[] Bytes(ImageSource source)
        {
            using Stream stream = ((StreamImageSource)source).Stream(CancellationToken.None).GetAwaiter().GetResult();
            // Copied into a buffer so the bytes can be compared or decoded after the source stream
            // is disposed.
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        static SKColor Centre(byte[] picture)
        {
            using SKBitmap bitmap = SKBitmap.Decode(picture);
            // Integer halves: a 640 × 480 picture is read at (320, 240).
            return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        }

        /// <summary>Whether the view holds the server's picture of the image: its colour, at its shape.</summary>
        static bool Shows(TouchImageView view, IPatientTimepointImage image)
        {
            // Anything other than a bitmap drawable, or no drawable at all, counts as not shown
            // yet.
            Android.Graphics.Bitmap shown = (view.Drawable as BitmapDrawable)?.Bitmap;
            // The bitmap must be 4:3 landscape. For example, 640 × 480 passes because 640·480 =
            // 480·640. A portrait or thumbnail-sized shape that breaks the ratio fails.
            if (shown == null || shown.Width * 480 != shown.Height * 640)
                return false;
            using var png = new MemoryStream();
            // Written out as PNG so `Centre` can decode it with SkiaSharp like the server's
            // picture.
            shown.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, png);
            // The expected colour comes from the server's 640 × 480 placeholder for the image's
            // type.
            SKColor have = Centre(png.ToArray()), want = Centre(OceanServer.Images.Placeholder(640, 480, image.ImageInfo.ImageType));
            // The summed channel difference must stay below 6. For example, 3 + 1 + 1 = 5 passes,
            // while 4 + 2 + 0 = 6 fails.
            return Math.Abs(have.Red - want.Red) + Math.Abs(have.Green - want.Green) + Math.Abs(have.Blue - want.Blue) < 6;
        }

        /// <summary>The capture page's footer arrow: next step, or the capture itself.</summary>
        static View Next(ImageCapturePage page) =>
            UI.Run(() => UI.Tree(page).OfType<StackLayout>().First(s => s.HeightRequest == 60 && s.Children.Count == 3 && s.Children[1] is Label).Children[2]);
    }
}
