/*
 * Shows one tooth chart image full screen, using the ID passed in as "ToothChartID" through
 * ActivityData.DataObject. OnCreate sets up a spinner dialog and the TouchImageView, then starts
 * an asynchronous fetch through DataFactory. The result is decoded in the callback, and the bitmap
 * is handed to the view on the UI thread, which also hides the spinner. Double-tap switches
 * between the fitted view and drag/zoom mode.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.Utility;
using MineVik.MobileShared.Android;

namespace MineVik.MineVik.Droid
{
    [Activity(Label = "@string/ToothChartImageViewer", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class ToothChartViewerActivity : Activity
    {
        ProgressDialog _progressDialog;
        TouchImageView _View;

        bool _progressShowing;

        string ptceID;

        protected override void OnCreate(Bundle bundle)
        {
            // Full screen and no title are requested before base.OnCreate and SetContentView,
            // because Android only accepts window features before content is added.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ToothChartViewerActivity);

            try
            {
                ptceID = "";

                _progressDialog = new ProgressDialog(this);
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                _progressDialog.Indeterminate = false;
                _progressDialog.SetCancelable(true);

                if (ActivityData.DataObject.ContainsKey("ToothChartID"))
                {
                    ptceID = (string)ActivityData.DataObject["ToothChartID"];
                }

                if (string.IsNullOrEmpty(ptceID))
                {
                    // Finish only schedules the close, so the rest of OnCreate still runs,
                    // including LoadChart with an empty ID.
                    Finish();
                }

                _View = FindViewById<TouchImageView>(Resource.Id.imgToothChart);
                _View.DoubleTap += imgImageViewer_DoubleTap;
                _View.EnableDragZoomChanged += imgImageViewer_EnableDragZoomChanged;
                _View.SetScaleType(ImageView.ScaleType.FitCenter);
                RegisterForContextMenu(_View);
                LoadChart();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        void LoadChart()
        {
            _progressDialog.Show();
            _progressShowing = true;
            // The fetch completes through MainImageLoaded, which may run off the UI thread.
            DataFactory.GetToothChartImageDataForTreatmentCardEntryAsync(Program.GetOcean(), ptceID, MainImageLoaded);
        }

        /// <summary>
        /// A null result, null data or a zero-length array all leave bmp null, so SetImage shows
        /// the no_image placeholder instead.
        /// </summary>
        void MainImageLoaded(IOceanAsyncResult<byte[]> result)
        {
            try
            {
                Bitmap bmp = null;

                if (result != null)
                {
                    if (result.Result != null)
                    {
                        if (result.Result.Length != 0)
                        {
                            bmp = BitmapFactory.DecodeByteArray(result.Result, 0, result.Result.Length);
                        }
                    }
                }

                result = null;
                // View and dialog updates are marshalled to the UI thread, because this callback
                // can arrive on another thread.
                RunOnUiThread(() =>
                {
                    SetImage(bmp);
                    bmp = null;
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        void SetImage(Bitmap bmp)
        {
            try
            {
                var view = _View;

                if (bmp == null)
                {
                    bmp = ((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.no_image)).Bitmap;
                }

                view.SetImage(bmp);
                bmp = null;

                // The flag keeps the dialog from being hidden twice, and OnDestroy clears it
                // before dismissing.
                if (_progressShowing)
                {
                    _progressDialog.Hide();
                    _progressShowing = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Zooming in to 2x at the tap point happens before drag/zoom is enabled. Disabling it
        /// makes the view's setter call Restore, which fits the image back into the view.
        /// </summary>
        void imgImageViewer_DoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
        {
            try
            {
                var enable = !_View.EnableDragZoom;
                if (enable)
                {
                    _View.ZoomAt(2.0f, e.X, e.Y);
                }
                _View.EnableDragZoom = enable;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        void imgImageViewer_EnableDragZoomChanged(object sender, EventArgs e)
        {
            try
            {
                // The background is cleared only when zoom is turned on; nothing here restores it
                // when zoom is turned off.
                if (_View.EnableDragZoom)
                {
                    _View.SetBackgroundDrawable(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // Detaching the drawable before the dialog is disposed and generation 0 is
                // collected releases the view's reference to the chart bitmap.
                _View.SetImageDrawable(null);
                if (_progressDialog != null)
                {
                    _progressShowing = false;
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                }

                GC.Collect(0);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            base.OnDestroy();
        }
    }
}
