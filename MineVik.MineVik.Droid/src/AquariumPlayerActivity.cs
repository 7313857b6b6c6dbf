/*
 * Full-screen Android activity that plays a list of presentations taken from
 * ActivityData.DataObject, showing each one as a video or an image and cycling through them with
 * wrap-around. OnCreate reads the list, wires the video completion handler, the controller's
 * previous and next handlers, the swipe handlers and the hide timer, then calls PlayMedia for the
 * first item. PlayMedia reads the first source of the current presentation: encrypted files are
 * fetched asynchronously, with DownloadProgress driving a progress dialog, and MediaFileGotten
 * then calls PlayVideo or ShowImage on the UI thread, while streamed movies play straight from
 * their URL. Every navigation path updates _CurrentPresentationIndex and _CurrentPresentation
 * together before calling PlayMedia. The progress dialog is created on the first progress report
 * and closed when the file arrives; cancelling it finishes the activity and makes the next
 * progress report ask the download to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

using MineVik.Data.Core.Aquarium;
using MineVik.Data.Aquarium;
using MineVik.Data.Core;
using ControlDataBound = MineVik.Data.Core.Ocean;
using MineVik.DataModel.Aquarium;

using Android.Views.Animations;
using Java.Util;

using MineVik.DataModel;
using MineVik.MineVik;
using MineVik.Data.Ocean;
using OceanCore = MineVik.Data.Core.Ocean;
using MineVik.Utility;
using MineVik.DataModel.Core.Aquarium;
using MineVik.MobileShared.Android;

namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Because these changes are declared as handled, rotating the device does not recreate the
    /// activity; OnConfigurationChanged runs instead and re-checks whether the description should
    /// be shown.
    /// </summary>
    [Activity(Label = "@string/Aquarium",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class AquariumPlayerActivity : Activity
    {
        /// <summary>
        /// Position in _Presentations, kept in the range 0 to Count - 1 by wrapping in both
        /// directions.
        /// </summary>
        int _CurrentPresentationIndex;
        List<AquariumPresentation> _Presentations;
        AquariumPresentation _CurrentPresentation;
        /// <summary>
        /// Optional; when set, a view of the presentation is recorded each time an encrypted file
        /// finishes loading.
        /// </summary>
        string _PatientID;
        RelativeLayout _MainLayout;

        VideoView _VideoPlayer;
        TouchImageView _ImageViewer;
        TextView _WatermarkName;
        LinearLayout _WatermarkLayout;
        TextView _Description;

        /// <summary>
        /// True while no controller is attached to the video view; screenTapped attaches the
        /// controller only when this is true, so repeated taps do not restart the timer.
        /// </summary>
        private bool _ControllerHidden = true;
        private ControllerHideTimer _ControllerTimer;

        ProgressDialog _progressDialog;
        /// <summary>
        /// True when the current dialog was built in horizontal style and should receive progress
        /// values.
        /// </summary>
        bool _UpdateProgress;
        /// <summary>
        /// Set when the user cancels the dialog and consumed by the next DownloadProgress call.
        /// </summary>
        bool _Cancelled;
        /// <summary>
        /// Path of the most recently loaded encrypted file; OnDestroy deletes the file at this path
        /// if it still exists.
        /// </summary>
        string _TempMediaPath = "";
        MediaController _Controller;

        protected override void OnCreate(Bundle bundle)
        {
            // Window flags and RequestWindowFeature must run before SetContentView, because
            // Android rejects feature requests once content has been added.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.AquariumPlayerActivity);

            try
            {
                if (ActivityData.DataObject.ContainsKey("AquariumPresentation"))
                {
                    _Presentations = (List<AquariumPresentation>)ActivityData.DataObject["AquariumPresentation"];
                }

                // Finishing and returning here keeps the indexing further down from running on an
                // empty list.
                if (_Presentations == null || _Presentations.Count == 0)
                {
                    Finish();
                    return;
                }

                if (ActivityData.DataObject.ContainsKey("PatientID"))
                {
                    _PatientID = (string)ActivityData.DataObject["PatientID"];
                }

                _MainLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayout);
                _WatermarkName = FindViewById<TextView>(Resource.Id.watermarkName);
                // The watermark stays hidden until PlayVideo shows it, so images never show it.
                _WatermarkName.Text = string.Format(Resources.GetString(Resource.String.WatermarkPresenter), Program.GetWatermarkName());
                _WatermarkName.Visibility = ViewStates.Gone;

                _WatermarkLayout = FindViewById<LinearLayout>(Resource.Id.watermarkLayout);
                _VideoPlayer = FindViewById<VideoView>(Resource.Id.videoPlayer);
                // With one presentation the video seeks to 0 and pauses instead of replaying;
                // otherwise it advances and wraps, e.g. with Count 3 and index 2 the increment
                // gives 3, which exceeds 2, so index becomes 0.
                _VideoPlayer.Completion += (sender, e) =>
                {
                    if (_Presentations.Count == 1)
                    {
                        _VideoPlayer.SeekTo(0);
                        _VideoPlayer.Pause();
                    }
                    else
                    {
                        if (++_CurrentPresentationIndex <= _Presentations.Count - 1)
                        {
                            _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
                            PlayMedia();
                        }
                        else
                        {
                            _CurrentPresentationIndex = 0;
                            _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
                            PlayMedia();
                        }
                    }
                };
                // Once the video is prepared, the watermark area is resized to the height the
                // video occupies on screen.
                _VideoPlayer.Prepared += _VideoPlayer_Prepared;

                _Controller = new MediaController(this);

                // The controller's previous and next handlers are attached only when there is more
                // than one presentation to step through.
                if (_Presentations.Count > 1)
                {
                    _Controller.PreviousClick += (sender, e) =>
                    {
                        // Steps back with wrap-around, e.g. index 0 with Count 3 becomes -1 and
                        // then 2.
                        _CurrentPresentationIndex--;
                        if (_CurrentPresentationIndex < 0)
                        {
                            _CurrentPresentationIndex = _Presentations.Count - 1;
                        }
                        _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
                        PlayMedia();
                    };

                    _Controller.NextClick += (sender, e) =>
                    {
                        _CurrentPresentationIndex++;
                        if (_CurrentPresentationIndex > _Presentations.Count - 1)
                        {
                            _CurrentPresentationIndex = 0;
                        }
                        _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
                        PlayMedia();
                    };
                }

                _ImageViewer = FindViewById<TouchImageView>(Resource.Id.ivImage);
                _ImageViewer.SetScaleType(ImageView.ScaleType.FitCenter);

                // A left swipe moves to the next item and a right swipe to the previous one,
                // through the same methods as the exported buttons.
                _ImageViewer.SwipeLeft += ImageViewer_SwipeLeft;
                _ImageViewer.SwipeRight += ImageViewer_SwipeRight;

                // The callback detaches the controller from the video view so that the next tap
                // can show it again.
                _ControllerTimer = new ControllerHideTimer(2000, 1000, () =>
                {
                    HideController();
                });

                _CurrentPresentationIndex = 0;
                _CurrentPresentation = _Presentations[_CurrentPresentationIndex];

                _Description = FindViewById<TextView>(Resource.Id.tvDescription);
                // Runs before PlayMedia, so the image viewer's visibility at this point comes from
                // the layout.
                UpdateDescription();

                PlayMedia();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// The sender is the MediaPlayer. Height over width times the layout width gives the
        /// on-screen video height when it fills the width, e.g. a 1920x1080 video gives 0.5625, and
        /// with a 1280-wide layout the watermark area becomes 720 high, so its gravity places the
        /// name inside the picture.
        /// </summary>
        private void _VideoPlayer_Prepared(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Android.Media.MediaPlayer p = (Android.Media.MediaPlayer)sender;
                int nHeight = p.VideoHeight;
                int nWidth = p.VideoWidth;

                double nAspectRatio = (double)nHeight / (double)nWidth;
                double nRatio = (double)_MainLayout.Width * nAspectRatio;

                ViewGroup.LayoutParams l = _WatermarkLayout.LayoutParameters;
                l.Height = (int)nRatio;
                _WatermarkLayout.LayoutParameters = l;
            });
        }

        /// <summary>
        /// Passes a null view because nextButtonTapped ignores its argument; any failure goes to
        /// the exception handler instead of escaping the event.
        /// </summary>
        private void ImageViewer_SwipeLeft(object sender, EventArgs e)
        {
            try
            {
                nextButtonTapped(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        private void ImageViewer_SwipeRight(object sender, EventArgs e)
        {
            try
            {
                prevButtonTapped(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Called instead of recreation because of the ConfigurationChanges in the attribute; base
        /// must run first.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            UpdateDescription();
        }

        /// <summary>
        /// The description shows only in portrait while the image viewer is gone; in landscape or
        /// while an image is shown it is hidden.
        /// </summary>
        private void UpdateDescription()
        {
            try
            {
                if((Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait) && (_ImageViewer.Visibility == ViewStates.Gone))
                {
                    _Description.Visibility = ViewStates.Visible;
                }
                else
                {
                    _Description.Visibility = ViewStates.Gone;
                }
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// When a loaded file exists, playback is stopped and the player disposed before the file
        /// is deleted, so the player no longer has it open. The controller is disposed and nulled
        /// in either case.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                if (!string.IsNullOrEmpty(_TempMediaPath) && System.IO.File.Exists(_TempMediaPath))
                {
                    _VideoPlayer.StopPlayback();

                    _VideoPlayer.Dispose();
                    _VideoPlayer = null;
                    
                    System.IO.File.Delete(_TempMediaPath);
                }

                if (_Controller != null)
                {
                    _Controller.Dispose();
                }
                _Controller = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Export publishes the method to Java under this name so a layout onClick attribute can
        /// reach it; the view argument is not used, and the swipe handler passes null.
        /// </summary>
        [Java.Interop.Export("prevButtonTapped")]
        public void prevButtonTapped(View view)
        {
            _CurrentPresentationIndex--;
            if (_CurrentPresentationIndex < 0)
            {
                _CurrentPresentationIndex = _Presentations.Count - 1;
            }
            _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
            PlayMedia();
        }

        [Java.Interop.Export("nextButtonTapped")]
        public void nextButtonTapped(View view)
        {
            _CurrentPresentationIndex++;
            if (_CurrentPresentationIndex > _Presentations.Count - 1)
            {
                _CurrentPresentationIndex = 0;
            }
            _CurrentPresentation = _Presentations[_CurrentPresentationIndex];
            PlayMedia();
        }

        /// <summary>
        /// A single image ignores taps. Otherwise, if the video view is visible and no controller
        /// is attached, the controller is attached, shown for 2000 ms, and the timer is started to
        /// detach it again. ShowImage hides the video view, so images never get a controller here.
        /// </summary>
        [Java.Interop.Export("screenTapped")]
        public void screenTapped(View view)
        {
            if (_ImageViewer.Visibility == ViewStates.Visible && _Presentations.Count == 1)
            {
                //Do nothing
            }
            else
            {
                if (_VideoPlayer.Visibility != ViewStates.Gone)
                {
                    if (_ControllerHidden)
                    {
                        _VideoPlayer.SetMediaController(_Controller);

                        _ControllerHidden = false;

                        _Controller.Show(2000);
                        _ControllerTimer.Start();
                    }
                    
                }
            }
        }

        /// <summary>
        /// The null check covers the timer firing after OnDestroy has disposed and nulled the
        /// player.
        /// </summary>
        private void HideController()
        {
            if (_VideoPlayer != null)
            {
                _VideoPlayer.SetMediaController(null);
            }
            _ControllerHidden = true;
        }

        /// <summary>
        /// Only Sources[0] is used, and a presentation with no sources finishes the activity.
        /// Source types other than the two cases do nothing. Both fetch paths end in
        /// MediaFileGotten, but only the non-custom one reports progress, so custom content never
        /// opens the progress dialog.
        /// </summary>
        private void PlayMedia()
        {
            try
            {
                if (_CurrentPresentation.Sources == null || _CurrentPresentation.Sources.Count == 0)
                {
                    Finish();
                    return;
                }

                IAquariumMediaFileSource source = _CurrentPresentation.Sources[0];

                switch (source.SourceType)
                {
                    case (int)enumFileSourceType.EncryptedFile:

                        OceanFileCache cache = Program.GetOceanCache();

                        if (!_CurrentPresentation.IsCustomContent)
                        {
                            global::MineVik.Data.Core.Aquarium.DataFactory.GetMediaFileAsync(cache, source, MediaFileGotten, DownloadProgress);    
                        }
                        else
                        {
                            global::MineVik.Data.Aquarium.DataFactory.GetCustomMediaFileAsync(Program.GetOcean(), cache, _CurrentPresentation, MediaFileGotten, null);    
                        }

                        break;
                    // Streamed sources are played from their URL, and only when they are videos;
                    // a streamed picture shows nothing.
                    case (int)enumFileSourceType.Streaming:

                        // A streamed image falls through without showing anything and without
                        // updating the description.
                        if (_CurrentPresentation.MediaType == enumPresentationMediaType.Movie)
                        {
                            PlayVideo(source.URL);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// The path string is turned into a URI with Uri.Parse; the description text is refreshed,
        /// while its visibility is left to UpdateDescription.
        /// </summary>
        private void ShowImage(string uri)
        {
            try
            {
                _VideoPlayer.Visibility = ViewStates.Gone;

                _ImageViewer.Visibility = ViewStates.Visible;
                _ImageViewer.SetImageURI(Android.Net.Uri.Parse(uri));

                _Description.Text = _CurrentPresentation.Description;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// The video is started before its view is made visible, and the watermark is positioned
        /// after it is shown; the layout height for the watermark is set later by the Prepared
        /// handler.
        /// </summary>
        private void PlayVideo(string uri)
        {
            try
            {
                _ImageViewer.Visibility = ViewStates.Gone;

                _VideoPlayer.SetVideoURI(Android.Net.Uri.Parse(uri));
                _VideoPlayer.Start();

                _VideoPlayer.Visibility = ViewStates.Visible;

                _WatermarkName.Visibility = ViewStates.Visible;

                CalculateWatermarkPosition();

                _Description.Text = _CurrentPresentation.Description;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Maps each of the nine screen positions to the layout's vertical gravity and the text's
        /// horizontal gravity; any other value leaves the previous gravity unchanged.
        /// </summary>
        private void CalculateWatermarkPosition()
        {
            ScreenPosition position = Program.WatermarkPosition;

            if (position == ScreenPosition.TopLeft)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Top);
                _WatermarkName.Gravity = GravityFlags.Left;
            }

            if (position == ScreenPosition.CenterLeft)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Center);
                _WatermarkName.Gravity = GravityFlags.Left;
            }

            if (position == ScreenPosition.BottomLeft)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Bottom);
                _WatermarkName.Gravity = GravityFlags.Left;
            }

            if (position == ScreenPosition.TopCenter)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Top);
                _WatermarkName.Gravity = GravityFlags.Center;
            }

            if (position == ScreenPosition.Center)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Center);
                _WatermarkName.Gravity = GravityFlags.Center;
            }

            if (position == ScreenPosition.BottomCenter)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Bottom);
                _WatermarkName.Gravity = GravityFlags.Center;
            }

            if (position == ScreenPosition.TopRight)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Top);
                _WatermarkName.Gravity = GravityFlags.Right;
            }

            if (position == ScreenPosition.CenterRight)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Center);
                _WatermarkName.Gravity = GravityFlags.Right;
            }

            if (position == ScreenPosition.BottomRight)
            {
                _WatermarkLayout.SetVerticalGravity(GravityFlags.Bottom);
                _WatermarkName.Gravity = GravityFlags.Right;
            }
        }
        
        /// <summary>
        /// Called from the download, which is why the dialog update is sent to the UI thread. A
        /// pending cancel is answered by setting e.Cancel and clearing the flag, so the request is
        /// passed on once.
        /// </summary>
        private void DownloadProgress(ProgressEventArgs e)
        {
            if (_Cancelled)
            {
                e.Cancel = true;
                _Cancelled = false;
            }
            else
            {
                RunOnUiThread(() =>
                {
                    UpdateProgress(e);
                });
            }
        }

        /// <summary>
        /// The first report creates a horizontal dialog. Values are applied only when Max is
        /// positive and a download rate is known. TimeSpan Minutes and Seconds are components, so
        /// 125 seconds shows 2 and 5, and 3725 seconds also shows 2 and 5 because the hour is not
        /// included.
        /// </summary>
        private void UpdateProgress(ProgressEventArgs e)
        {
            try
            {
                if (_progressDialog == null)
                {
                    CreateProgressDialog(Resources.GetString(Resource.String.Downloading), Resources.GetString(Resource.String.DownloadingPresentation), true);
                }

                if (_progressDialog != null)
                {
                    if (e.Max > 0 && _UpdateProgress)
                    {
                        if (_progressDialog.Max != e.Max)
                        {
                            _progressDialog.Max = (int)e.Max;
                        }

                        if (e.Progress >= 0 && e.Progress <= _progressDialog.Max && e.ProgressPerSecond > 0)
                        {
                            TimeSpan t = TimeSpan.FromSeconds(e.SecondsRemaining);
                            _progressDialog.SetMessage(string.Format(Resources.GetString(Resource.String.DownloadingPresentationTimeRemaining), t.Minutes, t.Seconds));

                            _progressDialog.Progress = (int)e.Progress;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        private void CustomMediaFileGotten(OceanCore.IOceanAsyncResult<string> result)
        {
            try
            {
                RunOnUiThread(() =>
                {
                    CloseProgressDialog();
                });

                if (result != null && !string.IsNullOrEmpty(result.Result))
                {
                    string filePath = result.Result;

                    RunOnUiThread(() =>
                    {
                        ShowImage(filePath);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// The dialog is closed whether or not a file arrived; a null or empty result leaves the
        /// screen unchanged. A non-empty path is stored for deletion in OnDestroy, and the view is
        /// recorded before the media type chooses between video and image.
        /// </summary>
        private void MediaFileGotten(OceanCore.IOceanAsyncResult<string> result)
        {
            try
            {
                RunOnUiThread(() =>
                {
                    CloseProgressDialog();
                });

                if (result != null && !string.IsNullOrEmpty(result.Result))
                {
                    _TempMediaPath = result.Result;

                    RunOnUiThread(() =>
                    {
                        if (!string.IsNullOrEmpty(_PatientID))
                        {
                            // Both callbacks are null, so the result of recording the view is not
                            // observed.
                            global::MineVik.Data.Aquarium.DataFactory.PatientViewedSharedPresentationAsync(Program.GetOcean(), _PatientID, _CurrentPresentation.ID, null, null);
                        }

                        switch (_CurrentPresentation.MediaType)
                        {
                            case enumPresentationMediaType.Movie:
                                PlayVideo(_TempMediaPath);
                                break;
                            case enumPresentationMediaType.Image:
                                ShowImage(_TempMediaPath);
                                break;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        #region Progress Dialog

        /// <summary>
        /// A dialog of the wrong kind is closed so that a new one is built in the requested style;
        /// a dialog of the right kind is reused, with only its title and message replaced before
        /// Show.
        /// </summary>
        private void CreateProgressDialog(string title, string msg, bool bShowProgress)
        {
            try
            {
                if (_UpdateProgress != bShowProgress)
                {
                    CloseProgressDialog();
                }

                _UpdateProgress = bShowProgress;

                if (_progressDialog == null)
                {
                    _progressDialog = new ProgressDialog(this);
                    _progressDialog.CancelEvent += progressDialog_CancelEvent;
                    if (bShowProgress)
                    {
                        _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                        _progressDialog.Progress = 0;
                    }
                    else
                    {
                        _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                    }

                    _progressDialog.Indeterminate = false;
                    // The back key cancels the dialog and raises CancelEvent, while touches
                    // outside it do not.
                    _progressDialog.SetCancelable(true);
                    _progressDialog.SetCanceledOnTouchOutside(false);
                }

                _progressDialog.SetTitle(title);
                _progressDialog.SetMessage(msg);
                _progressDialog.Show();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Unsubscribes before dismissing and nulls the field, so the next progress report builds a
        /// fresh dialog.
        /// </summary>
        private void CloseProgressDialog()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.CancelEvent -= progressDialog_CancelEvent;
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                }
                _progressDialog = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Finishes the activity right away; the flag lets the next DownloadProgress call tell the
        /// download to stop.
        /// </summary>
        void progressDialog_CancelEvent(object sender, EventArgs args)
        {
            _Cancelled = true;

            Finish();
        }

#endregion
    }
}
