using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Popups;
using NControl.Controls;
using MineVik.Tests.Harness;
using MineVik.MineVik.Models;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace MineVik.Tests
{
    [Collection(AppCollection.Name)]
    public class ImageJobTests
    {
        readonly AppFixture _app;
        readonly ITestOutputHelper _out;
        public ImageJobTests(AppFixture app, ITestOutputHelper output) { _app = app; _out = output; }

        [Fact]
        public void ExploreGallery()
        {
            PatientImagesPage page = OpenGallery();
            var vm = (PatientImagesViewModel)page.BindingContext;
            _out.WriteLine(UI.Run(() => vm.TimepointSelection + " | " + vm.ImageLayoutSelection + " | " + string.Join(",", vm.ImagesItemsSource.Select(i => i.ImageInfo.ImageType + ":" + i.ThumbImage?.Length + ":" + i.ImageInfo.Analyses?.Count))));
            _out.WriteLine(string.Join(" / ", UI.Run(() => UI.Tree(page).OfType<DropDownButton>().Select(b => b.Text + b.IsVisible))));_out.WriteLine(string.Join(" / ", UI.Texts(page)));
            // layout
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<DropDownButton>().ElementAt(1)));
            var popup = UI.WaitFind<ChooseImageLayoutPopup>(page);
            UI.Run(() => UI.Find<ListView>(popup).SelectedItem = vm.ImageLayoutItemsSource.First(l => l.Name == "Intraoral"));
            UI.WaitFor(() => vm.ImageLayoutVisible, "layout");
            var layout = UI.Run(() => UI.Tree(page).OfType<AbsoluteLayout>().First(a => a.Parent is StackLayout sl && sl.Parent is ScrollView));
            _out.WriteLine(UI.Run(() => string.Join(";", layout.Children.Select(c => AbsoluteLayout.GetLayoutBounds(c).ToString()))));
            // timepoint
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<DropDownButton>().ElementAt(0)));
            var tpp = UI.WaitFind<ChooseTimepointPopup>(page);
            UI.Run(() => UI.Find<ListView>(tpp).SelectedItem = vm.TimepointItemsSource[1]);
            UI.WaitFor(() => vm.TimepointSelection.Contains("Progress") && !vm.IsContentBusy, "tp");
            System.Threading.Thread.Sleep(3000);
            _out.WriteLine(UI.Run(() => vm.TimepointSelection + " | " + vm.ImageLayoutSelection + " | " + string.Join(",", vm.ImagesItemsSource.Select(i => i.ImageInfo.ImageType + ":" + i.ThumbImage?.Length))));
            _out.WriteLine(UI.Run(() => string.Join(";", layout.Children.Select(c => AbsoluteLayout.GetLayoutBounds(c).ToString()))));
        }

        [Fact]
        public void ExploreSuperImpose()
        {
            PatientProfilePage profile = OpenProfile();
            UI.Tap(UI.Run(() => (View)UI.Find<Label>(UI.Find<PatientOptionsCard>(profile), l => l.Text == Strings.title_super_impose).Parent));
            SuperImposePage page = UI.WaitForPage<SuperImposePage>();
            var vm = (SideBySideViewModel)page.BindingContext;
            UI.WaitFor(() => vm.ImagesItemsSourceRight != null && !vm.IsRightContentBusy, "both sides");
            _out.WriteLine(UI.Run(() => vm.TimepointSelectionLeft + " | " + vm.TimepointSelectionRight + " | " + string.Join(",", vm.ImagesItemsSourceLeft.Select(i => i.ImageInfo.ImageType)) + " | " + string.Join(",", vm.ImagesItemsSourceRight.Select(i => i.ImageInfo.ImageType))));
            UI.Click(page, Strings.btn_pan_zoom);
            System.Threading.Thread.Sleep(500);
            _out.WriteLine("toasts: " + string.Join("|", UI.Toasts(page)));
            var bars = UI.Run(() => UI.Tree(page).OfType<SideBar>().ToArray());
            UI.Run(() => UI.Find<ListView>(bars[0]).SelectedItem = vm.ImagesItemsSourceLeft[0]);
            UI.Run(() => UI.Find<ListView>(bars[1]).SelectedItem = vm.ImagesItemsSourceRight[1]);
            var hs = UI.Run(() => UI.Tree(page).OfType<HighlightImageContainer>().ToArray());
            UI.WaitFor(() => hs[0].Source != null && hs[1].Source != null, "images");
            System.Threading.Thread.Sleep(1500);
            UI.Click(page, Strings.btn_pan_zoom);
            System.Threading.Thread.Sleep(500);
            _out.WriteLine(string.Join("|", UI.Run(() => UI.Tree(page).OfType<Button>().Select(b => b.Text))));
        }

        [Fact]
        public void ExploreCeph()
        {
            PatientImagesPage gallery = OpenGallery();
            var gvm = (PatientImagesViewModel)gallery.BindingContext;
            var img = UI.Run(() => gvm.ImagesItemsSource.First(i => i.ImageInfo.ImageType == 31));
            UI.Run(() => BaseContentPage.NavigateToPage(gallery.Navigation, typeof(CephTracingPage), img));
            var page = UI.WaitForPage<CephTracingPage>();
            var vm = (CephTracingViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "ceph");
            System.Threading.Thread.Sleep(1000);
            _out.WriteLine(UI.Run(() => vm.AnalysisTitle + " | " + vm.ImageWidth + "x" + vm.ImageHeight + " | " + vm.ImageSource?.Length + " | " + vm.SvgImageSource + " | " + vm.SvgMeasurementsSource));
            _out.WriteLine(UI.Run(() => string.Join(";", vm.TableGroupSource.SelectMany(g => g.Select(i => g.Key + ":" + i.Title + " " + i.Value + " " + i.Norm + " " + i.StdDev + " " + i.DevNorm)))));
        }

        [Fact]
        public void ExploreCapture()
        {
            PatientImagesPage gallery = OpenGallery();
            var gvm = (PatientImagesViewModel)gallery.BindingContext;
            _out.WriteLine("navbar items: " + UI.Run(() => gallery.ToolbarItems.Count));
            UI.Run(() => BaseContentPage.NavigateToPage(gallery.Navigation, typeof(ImageCapturePage), "{A0000000-0000-0000-0000-000000000001}", gvm.TimepointItemsSource, gvm.SelectedTimepointId));
            var page = UI.WaitForPage<ImageCapturePage>();
            var vm = (PatientImageCaptureViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy, "capture vm");
            _out.WriteLine(UI.Run(() => string.Join(",", vm.TimepointItemSource.Select(t => t.Title + t.IsSelected)) + " | " + string.Join(",", vm.TimepointNameItemSource) + " | " + string.Join(",", vm.CaptureSequenceItems.Select(q => q.Title + ":" + string.Join("/", q.ImageItems))) + " | " + string.Join(",", vm.CaptureImageItems.Select(q => q.Title))));
            var create = UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as SvgImage)?.SvgResource?.EndsWith("add.svg") == true));
            UI.Tap(create);
            var ct = UI.WaitForPage<CreateTimepointPage>();
            UI.Type(UI.Find<Entry>(ct), "Retention Check");
            UI.Tap(UI.Find<Image>(ct, i => (i.Source as FileImageSource)?.File == "save_icon_new.png"));
            UI.WaitForPage<ImageCapturePage>();
            _out.WriteLine(UI.Run(() => string.Join(",", vm.TimepointItemSource.Select(t => t.Title + t.IsSelected + t.Id)) + " next " + vm.NextOpacity));
            var footer = UI.Run(() => UI.Tree(page).OfType<StackLayout>().First(s => s.HeightRequest == 60 && s.Children.Count == 3 && s.Children[1] is Label));
            UI.Tap(UI.Run(() => footer.Children[2]));
            UI.Tap(UI.Find<Label>(page, l => l.Text == Strings.image_capture_image_tab));
            var imgList = UI.WaitFor(() => UI.Tree(page).OfType<ListView>().FirstOrDefault(l => l.ItemsSource == vm.CaptureImageItems), "image list");
            UI.Run(() => imgList.SelectedItem = vm.CaptureImageItems.First(q => q.Title == "Frontal"));
            _out.WriteLine("next " + UI.Run(() => vm.NextOpacity));
            UI.Tap(UI.Run(() => footer.Children[2]));
            var popup = UI.WaitFind<NotificationPopup>(page);
            _out.WriteLine(string.Join("|", UI.Texts(popup)));
            UI.Click(popup, global::MineVik.MobileShared.Resources.Strings.ok);
            _out.WriteLine(UI.Run(() => gvm.TimepointSelection + " | " + string.Join(",", gvm.TimepointItemsSource.Select(t => t.Description))));

            // behind the seat
            Camera.Clear();
            using (var bitmap = new SKBitmap(480, 640)) { bitmap.Erase(SKColors.Red); File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("ANDROID_CAMERA_DIR"), "face.jpg"), bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray()); }
            var preview = UI.Find<CameraPreview>(page);
            UI.Run(() => { page.Layout(new Rectangle(0, 0, App.PageWidth, App.PageHeight)); Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(preview, Xamarin.Forms.Forms.Context); });
            _out.WriteLine("preview " + UI.Run(() => preview.Bounds.ToString()) + " page " + UI.Run(() => App.PageWidth + "x" + App.PageHeight + " px " + App.PhonePixelWidth + "x" + App.PhonePixelHeight));
            UI.Run(() => { vm.ResetImageCaptureVars(); preview.StartPreview(); });
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as SvgImage)?.SvgResource?.EndsWith("twotone_lens.svg") == true)));
            var crop = UI.Find<CropImageView>(page);
            UI.WaitFor(() => UI.Tree(crop).OfType<Image>().Any(i => i.IsVisible && i.Source != null), "edit image");
            System.Threading.Thread.Sleep(500);
            UI.Tap(UI.Run(() => UI.Tree(page).OfType<ViewButton>().First(b => (b.View as Label)?.Text == Strings.ok)));
            var confirm = UI.WaitFind<ConfirmPopup>(page);
            _out.WriteLine(string.Join("|", UI.Texts(confirm)));
            UI.Click(confirm, Strings.yes);
            var save = UI.WaitForPage<ImageCaptureSavePage>();
            _out.WriteLine(string.Join("|", UI.Texts(save)));
            UI.Tap(UI.Run(() => UI.Tree(save).OfType<StackLayout>().First(x => x.GestureRecognizers.Count > 0 && x.Children.Count == 2 && x.Children[0] is Label)));
            var note = UI.WaitFind<NotificationPopup>(save);
            _out.WriteLine(string.Join("|", UI.Texts(note)));
            UI.Click(note, global::MineVik.MobileShared.Resources.Strings.ok);
            UI.WaitForPage<PatientImagesPage>();
            UI.WaitFor(() => _app.Store.Rows("TimepointImages").Count > 11, "upload");
            _out.WriteLine(UI.Run(() => gvm.TimepointSelection + " | " + gvm.PromptCaptureMessage + gvm.PromptCaptureVis));
        }

        PatientImagesPage OpenGallery()
        {
            PatientProfilePage profile = OpenProfile();
            UI.Tap(UI.Find<ProfileMugshotView>(profile).Children.OfType<View>().First(v => v.GestureRecognizers.Count > 0));
            PatientImagesPage page = UI.WaitForPage<PatientImagesPage>();
            var vm = (PatientImagesViewModel)page.BindingContext;
            UI.WaitFor(() => !vm.IsContentBusy && vm.ImagesItemsSource != null, "images");
            return page;
        }

        PatientProfilePage OpenProfile()
        {
            HomePage home = _app.ReachHome();
            UI.Run(() => BaseContentPage.NavigateToPage(home.Navigation, typeof(SearchPatientsPage)));
            SearchPatientsPage search = UI.WaitForPage<SearchPatientsPage>();
            var svm = (PatientSearchViewModel)search.BindingContext;
            var bar = UI.Find<BaseSearchBar>(search);
            UI.Run(() => { bar.Text = "Berg, Anna"; bar.OnSearchButtonPressed(); });
            UI.WaitFor(() => svm.ItemsSource.Any(i => !i.IsHistory), "search results");
            UI.Run(() => UI.Find<ListView>(search).SelectedItem = svm.ItemsSource.First(i => !i.IsHistory));
            return UI.WaitForPage<PatientProfilePage>();
        }
    }
}
