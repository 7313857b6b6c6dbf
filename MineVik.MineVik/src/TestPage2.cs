/*
 * Test page that shows a live camera preview with face detection, three toggle buttons, and a
 * small image of the latest detected face. When the preview raises FaceRectangles, the handler
 * switches to the main thread. There it takes the first cropped face, turns it to grayscale,
 * downsamples it through the platform IImageEditing service, and displays the result. Each button
 * flips one preview property (Camera, Flash or FaceDetection), and the Flash and FaceDetection
 * buttons repaint themselves green for on or red for off. The layered layout is placed in the base
 * page's ActivityIndicator container, which becomes the page content.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineVik.MobileShared.Interfaces;
using MineVik.Data.Core;
using System.IO;
using System.Linq;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class TestPage2 : BaseContentPage
    {
        public TestPage2() : base()
        {
            Title = "Empty";
            HideNavBar = true;
            BackgroundColor = Color.Black;
            SetupLayout();
        }

        private void SetupLayout()
        {
            double picture_quality = 0.75;
            float scale = (float)(200.0 / picture_quality);

            var face_image = new Image {
                BackgroundColor = Color.Pink,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };

            // Starts on the rear camera at 300 by 300 with face detection on. The same
            // picture_quality value is passed as PictureQuality here and as the last DownSample
            // argument.
            var camera_preview = new CameraPreview {
                FaceConfidenceScore = 70,
                Camera = MobileShared.Views.CameraOptions.Rear,
                PictureQuality = (float)picture_quality,
                HeightRequest = 300,
                WidthRequest = 300,
                FaceDetectionMSTimer = 1000,
                FaceDetection = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            camera_preview.FaceRectangles += (object sender, MobileShared.ContentEventArgs e) => {
                // Image.Source is set inside this action, so the work is moved to the UI thread
                // with BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread ( () => {
                    // Checked again inside the queued action, so a result that arrives after face
                    // detection has been switched off is dropped.
                    if(camera_preview.FaceDetection)
                    {
                        // Content carries a List<CroppedFace>, and only the first face is shown.
                        var faces = (List<MobileShared.Views.CroppedFace>)e.Content;
                        var gray = DependencyService.Get<IImageEditing>().GrayScale (faces[0].FaceData);
                        // Shrinks the grayscale face to 100 by 100 before display, using the same
                        // 0.75 quality as the preview.
                        var resized = DependencyService.Get<IImageEditing>().DownSample(gray, 100, 100, (float)0.75);

                        // FromStream takes a factory, so each load opens a fresh MemoryStream over
                        // the same resized bytes.
                        face_image.Source = ImageSource.FromStream (() => new MemoryStream (resized));
                    }
                });
            };

            var convert_btn = new Button {
                Text = "Change Camera",
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                MinimumHeightRequest = 25,
                TextColor = Color.White,
                BackgroundColor = Color.Cyan
            };

            // Toggles between the rear and front cameras; any value other than Rear switches to
            // Rear.
            convert_btn.Clicked += (object sender, System.EventArgs e) => {
                if (camera_preview.Camera == MobileShared.Views.CameraOptions.Rear) {
                    camera_preview.Camera = MobileShared.Views.CameraOptions.Front;
                } else {
                    camera_preview.Camera = MobileShared.Views.CameraOptions.Rear;
                }
            };

            var flash_btn = new Button {
                Text = "Flash On/Off",
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                MinimumHeightRequest = 25,
                TextColor = Color.White,
                BackgroundColor = camera_preview.Flash ? Color.Green : Color.Red
            };

            flash_btn.Clicked += async (object sender, System.EventArgs e) => {
                if (camera_preview.Flash) {
                    camera_preview.Flash = false;
                } else {
                    camera_preview.Flash = true;
                }
                flash_btn.BackgroundColor = camera_preview.Flash ? Color.Green : Color.Red;
            };

            var face_btn = new Button {
                Text = "Face Detection",
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                MinimumHeightRequest = 25,
                TextColor = Color.White,
                BackgroundColor = camera_preview.FaceDetection ? Color.Green : Color.Red
            };

            // Turning this off makes the face handler ignore later FaceRectangles results and
            // leave the last face image showing.
            face_btn.Clicked += (object sender, System.EventArgs e) => {
                if (camera_preview.FaceDetection) {
                    camera_preview.FaceDetection = false;
                } else {
                    camera_preview.FaceDetection = true;
                }

                face_btn.BackgroundColor = camera_preview.FaceDetection ? Color.Green : Color.Red;
            };

            var btn_layout = new StackLayout{
                Padding = new Thickness(0, 20, 0, 0),
                Spacing = 5,
                Children = {
                    convert_btn,
                    flash_btn,
                    face_btn
                }
            };

            var test_layout = new AbsoluteLayout { 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // All three children fill the whole layout. Insertion order puts the preview at the
            // bottom, the face image above it, and the buttons on top.
            test_layout.Children.Add(camera_preview, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            test_layout.Children.Add(face_image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            test_layout.Children.Add(btn_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The test layout is placed inside the base page's ActivityIndicator container, and
            // that container becomes the page Content.
            ActivityIndicator.Content = test_layout;

            this.Content = ActivityIndicator;
        }
    }
}
