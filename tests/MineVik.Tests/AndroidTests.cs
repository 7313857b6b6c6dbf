/*
 * Tests for the Android library and MineVik.Utility covering: settings storage, the services the
 * Forms side resolves through DependencyService, image rotation, downsampling and cropping, QR
 * codes, signature slots in PDF forms, and the renderers the platform creates. The two helpers,
 * Jpeg and Size, drive the image tests. Jpeg makes flat test images, and Size reads back only
 * their dimensions, so the image asserts check pixel sizes, never content. Each test builds its
 * own inputs. Only the settings test relies on storage outliving the instance that wrote it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineVik.MobileShared.Android;
using MineVik.MobileShared.Android.CustomRenderers;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using MineVik.Utilitys;
using SkiaSharp;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>What the Android library (MineVik.MobileShared.Android with MineVik.MobileShared.Droid's classes) and MineVik.Utility do for the app's jobs.</summary>
    public class AndroidTests
    {
        /// <summary>
        /// Fills the whole bitmap with one colour and encodes it as JPEG at quality 90; callers
        /// need only its width and height.
        /// </summary>
        static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.CornflowerBlue);
                return SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            }
        }

        /// <summary>
        /// SKCodec reads the size from the encoded header, so the image is not decoded to pixels;
        /// the result is (width, height).
        /// </summary>
        static (int, int) Size(byte[] image)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(image)))
                return (codec.Info.Width, codec.Info.Height);
        }

        /// <summary>
        /// A class type rather than a primitive, so the test shows SetSetting and
        /// GetSetting&lt;T&gt; carry an object's properties.
        /// </summary>
        public class Point
        {
            public int X { get; set; }
            public int Y { get; set; }
        }

        [Fact]
        public void Settings_manager_reads_back_what_it_stored_and_a_default_for_another_type()
        {
            // Each write uses a new manager and the reads use a fourth, so the asserts show values
            // persist beyond the instance that stored them.
            new AndroidSettingsManager().SetSetting("server", "127.0.0.1");
            new AndroidSettingsManager().SetSetting("port", 8085);
            new AndroidSettingsManager().SetSetting("point", new Point { X = 3, Y = 4 });

            var settings = new AndroidSettingsManager();
            Assert.Equal("127.0.0.1", settings.GetSetting("server", ""));
            Assert.Equal(8085, settings.GetSetting("port", 0));
            Assert.Equal(4, settings.GetSetting<Point>("point").Y);
            // "server" holds a string; read as an int, it must give the default 7, not throw.
            Assert.Equal(7, settings.GetSetting("server", 7));
        }

        [Fact]
        public void App_settings_and_services_are_registered_for_the_forms_side()
        {
            // Resolved through DependencyService, so this checks that implementations are
            // registered, not only that the classes exist.
            var appSettings = Xamarin.Forms.DependencyService.Get<IAppSettings>();
            appSettings.SaveSetting(2.5, "zoom");
            appSettings.SaveSetting(true, "remember");
            Assert.Equal(2.5, appSettings.GetSetting<double>("zoom"));
            Assert.True(appSettings.GetSetting<bool>("remember"));
            Assert.NotNull(Xamarin.Forms.DependencyService.Get<IImageEditing>());
            Assert.NotNull(Xamarin.Forms.DependencyService.Get<IPDFUtility>());
        }

        [Fact]
        public void Image_rotate_downsample_and_adjustments_give_the_right_sizes()
        {
            byte[] image = Jpeg(40, 20);
            // A 90-degree turn swaps the sides: 40×20 becomes 20×40.
            Assert.Equal((20, 40), Size(ImageUtils.Rotate90CW(image)));
            // Fitting 40×20 within 10×10 keeps the 2:1 ratio, giving 10×5.
            Assert.Equal((10, 5), Size(ImageUtils.DownSample(image, 10, 10)));

            var adjustments = new IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>();
            var crop = new IndexedDictionary<ImageFilter, string>();
            crop.Add(ImageFilter.RotateAngle, "90:0");
            // The expected 10×10 matches taking half the width and a quarter of the height of the
            // rotated 20×40 image (0.5×20, 0.25×40); applied to the unrotated 40×20 image, it
            // would give 20×5.
            crop.Add(ImageFilter.RotateRect, "0, 0, 0.5, 0.25");
            adjustments.Add(HistoryType.CropRotate, crop);
            Assert.Equal((10, 10), Size(new ImageEditing().ApplyAdjustments(image, adjustments)));
        }

        [Fact]
        public void Downsampling_keeps_a_tall_photo_within_a_square_bound_and_a_small_one_at_its_size()
        {
            // As the capture page makes its square thumbnails and its screen-sized previews.
            var editing = Xamarin.Forms.DependencyService.Get<IImageEditing>();
            // 20×40 scaled by a quarter fits the 10×10 bound as 5×10.
            Assert.Equal((5, 10), Size(editing.DownSample(Jpeg(20, 40), 10, 10)));
            // The bound exceeds the image, and the size stays 20×40, so a small image is not
            // enlarged.
            Assert.Equal((20, 40), Size(editing.DownSample(Jpeg(20, 40), 100, 100)));
        }

        [Fact]
        public void Qr_code_made_for_a_text_reads_back_as_that_text()
        {
            byte[] png = new QrCodeScanningService().GenerateBitmap("patient:1042", 200, 200).Result;
            using (var bitmap = SKBitmap.Decode(png))
            {
                // Copied to Rgba8888 so the byte layout matches the RGBA32 format ZXing is told to
                // read.
                var pixels = bitmap.Copy(SKColorType.Rgba8888).Bytes;
                var result = new ZXing.BarcodeReaderGeneric().Decode(pixels, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32);
                Assert.Equal("patient:1042", result.Text);
            }
        }

        [Fact]
        public void Signing_a_form_closes_its_slot_and_leaves_the_others_required()
        {
            byte[] form;
            using (var builder = new PdfDocumentBuilder())
            {
                var page = builder.AddPage(595, 842);
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                // The two placeholders are plain text on one page; HasTokens and the signature
                // lookup find them in the built PDF.
                page.AddText("Consent <%PatientSignatureCapture%>", 12, new PdfPoint(50, 700), font);
                page.AddText("<%StaffInitialsCapture%>", 12, new PdfPoint(50, 600), font);
                form = builder.Build();
            }
            var pdf = new PDFUtility();
            Assert.True(pdf.HasTokens(new MemoryStream(form)));

            byte[] covered = pdf.CoverSignatureTokens(new MemoryStream(form)).ToArray();
            var required = pdf.GetRequiredSignatures(new MemoryStream(covered), SignerRole.Provider);
            // Both slots are still required after covering, patient first, then staff, when read
            // for a Provider.
            Assert.Equal(new[] { SignerRole.Patient, SignerRole.Staff }, required.Select(r => r.SignerRole));

            var patient = required[0];
            // The slot's position fields are copied from the required entry, so the signature
            // fills exactly that slot.
            var signature = new Signature { Page = patient.Page, Index = patient.Index, GlobalIndex = patient.GlobalIndex, SignerRole = patient.SignerRole, SignatureType = patient.SignatureType, SignatureData = Jpeg(100, 50) };
            byte[] signed = pdf.GetSignedPDF(new MemoryStream(covered), new List<Signature> { signature }, new DateTime(2026, 1, 2), "MM/dd/yyyy").ToArray();
            var left = pdf.GetRequiredSignatures(new MemoryStream(signed), SignerRole.Provider);
            // Signing the patient slot removes it, and only the staff initials stay required.
            Assert.Equal(SignerRole.Staff, Assert.Single(left).SignerRole);
        }

        [Fact]
        public void The_platform_makes_the_registered_renderer_of_the_preview_gradient_lift_slider_and_shape()
        {
            // Uses the same entry point the platform uses, so the renderer type checked is the one
            // registered for each view.
            IVisualElementRenderer Make(VisualElement view) => Platform.CreateRendererWithContext(view, Forms.Context);

            // The document preview as its page has it: laid out, then given the downloaded file;
            // the signature placement reads the content size back.
            var previewer = new WebViewFilePreviewer();
            // Laid out before its renderer exists, as the page does before the file arrives.
            previewer.Layout(new Rectangle(0, 0, 360, 640));
            var preview = Assert.IsType<WebViewFilePreviewerRenderer>(Make(previewer));
            preview.UpdateLayout();
            // Path is set after the renderer is made, so the renderer must pick up the property
            // change to load the viewer URL.
            previewer.Path = "/data/files/consent.pdf";
            Assert.EndsWith("viewer.html?file=/data/files/consent.pdf", preview.Control.Url);
            // The viewer the URL names is among the app's assets, which the stand-in reads from the output's Assets/.
            string asset = new Uri(preview.Control.Url).AbsolutePath.Substring("/android_asset/".Length);
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", asset)), asset);
            Assert.True(previewer.ContentWidth > 0 && previewer.ContentHeight > 0);
            // The viewer reads the local file it is given, and a file page reaches no other origin.
            Assert.True(preview.Control.Settings.AllowFileAccessFromFileURLs);
            Assert.False(preview.Control.Settings.AllowUniversalAccessFromFileURLs);

            Assert.IsType<GradientViewRenderer>(Make(new GradientView { StartColor = Color.Transparent, EndColor = Color.White }));

            // The brightness slider takes its value when the finger lifts.
            var slider = new LiftSlider { Minimum = -1, Maximum = 1 };
            ((LiftSliderRenderer)Make(slider)).Control.Drag(750);
            Assert.Equal(0.5, slider.Value, 3);

            var star = new ShapeView { ShapeType = ShapeType.Star, Color = Color.Gold, StrokeColor = Color.Blue };
            // The renderer's control holds the very view it was made for, not a copy.
            Assert.Same(star, Assert.IsType<ShapeRenderer>(Make(star)).Control.ShapeView);
        }
    }
}
