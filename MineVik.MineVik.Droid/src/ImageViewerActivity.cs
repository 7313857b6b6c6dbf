/*
 * Shows one patient image at a time full screen, lets the user swipe through a list, and
 * prefetches the images on either side of the current one. Two views take turns: a swipe animates
 * the active one out, swaps their roles and requests the new image for the other, which animates
 * in when the exit ends. Downloads are asynchronous. _IndexLoading and _IndexNeighbor track the
 * awaited main and neighbour download, and the progress callbacks turn cancel flags into e.Cancel.
 * Once an image is shown, SetImage starts one neighbour download and NeighborLoaded chains the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;

using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Images;
using MineVik.MobileShared.Android;
using MineVik.Utility;

using Debug = MineVik.Utility.Debug;
using Activity = Android.App.Activity;

namespace MineVik.MineVik.Droid
{
	/// <summary>
	/// Orientation, keyboard and screen-size changes are handled in OnConfigurationChanged instead
	/// of recreating the activity, so download state survives rotation.
	/// </summary>
	[Activity(Label = "@string/PatientImageViewer", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]                          
	public class ImageViewerActivity : Activity
	{
		#region Member Variables

		/// <summary>
		/// Direction of the last swipe; it selects the exit and enter animations and which
		/// neighbour is prefetched first. It starts as None, which prefetches right first.
		/// </summary>
		enum enumSwipeDirection
		{
			None,
			Left,
			Right
		}

		enum enumImageViews
		{
			one,
			two
		}

		private ProgressDialog _progressDialog;
		
		/// <summary>
		/// List passed by the caller, or null when none was passed; swipe handlers are attached
		/// only when it holds more than one image.
		/// </summary>
		List<IPatientTimepointImage> _Images;
		/// <summary>
		/// Cancel requests: Left and Right target a download on that side of _Index, Main targets
		/// the current main download. The progress callbacks consume them.
		/// </summary>
		bool _CancelLeft, _CancelRight, _CancelMain;
		/// <summary>
		/// Position of the displayed image in _Images; -1 until OnCreate finds the starting image
		/// in the list.
		/// </summary>
		int _Index = -1;
		/// <summary>
		/// _Active indexes the view showing the current image and _Inactive the other one;
		/// SwitchActive keeps them as 0 and 1 in some order.
		/// </summary>
		TouchImageView[] _Views = new TouchImageView[2];
		int _Active = 0;
		int _Inactive = 1;
		enumSwipeDirection _LastSwipe;
		/// <summary>
		/// Index of the main-image download whose callback is awaited; -1 means none. Its callback
		/// uses it to decide which image finished.
		/// </summary>
		int _IndexLoading = -1;
		/// <summary>
		/// Index of the neighbour download whose callback is awaited; -1 means none.
		/// </summary>
		int _IndexNeighbor = -1;
        //some devices seem to fire non-modal dialogs, multiple times. This flag prevents this.
        bool _progressShowing;
		#endregion
		#region Methods

        /// <summary>
        /// True at the last index, where no right neighbour exists, so callers treat a missing
        /// neighbour as already loaded. Example: with 3 images and _Index 2 it returns true without
        /// reading _Images[3].
        /// </summary>
        public bool ImageRightLoaded
        {
	        get
	        {
		        return (_Index >= (_Images.Count-1) || _Images[_Index + 1].IsLoaded);
	        }
        }

        /// <summary>
        /// True at index 0 or below for the same reason; otherwise it reports whether the image
        /// just before _Index is loaded.
        /// </summary>
        public bool ImageLeftLoaded
        {
	        get
	        {
		        return (_Index <= 0 || _Images[_Index - 1].IsLoaded);
	        }
        }

        private void SwitchActive()
		{
			int swap = _Inactive;
			_Inactive = _Active;
			_Active = swap;
		}

	    /// <summary>
	    /// Larger of the phone's pixel height and width, requested as both width and height so one
	    /// download fits either orientation. Example: 1080 by 1920 gives 1920.
	    /// </summary>
	    int image_dimen;

	    /// <summary>
	    /// No recreation happens because of the ConfigurationChanges attribute, so the active view
	    /// is cleared and the current image requested again. If that index is still loading,
	    /// LoadMainImage skips the duplicate request.
	    /// </summary>
	    public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
	    {
		    // Must overwrite the handling of config changes to prevent activity lifecylce events
		    base.OnConfigurationChanged(newConfig);

		    _Views[_Active].SetImage(null);
		    LoadMainImage(_Index);
	    }

	    protected override void OnCreate(Bundle bundle)
		{
			// Window flags and the no-title feature are set before SetContentView, because Android
			// rejects feature requests once content has been added.
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			RequestWindowFeature(WindowFeatures.NoTitle);
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.PatientImageViewer);

		    image_dimen = App.PhonePixelHeight > App.PhonePixelWidth ? (int) App.PhonePixelHeight : (int) App.PhonePixelWidth;
		    try
			{
				IPatientTimepointImage image = null;
				if (ActivityData.DataObject.ContainsKey("PatientTimepointImage"))
				{
					image = (IPatientTimepointImage)ActivityData.DataObject["PatientTimepointImage"];
				}
				if (image == null)
				{
					Finish();
				}

				if (ActivityData.DataObject.ContainsKey("PatientTimepointImages"))
				{
					_Images = (List<IPatientTimepointImage>)ActivityData.DataObject["PatientTimepointImages"];

					// The start index is the first entry whose FileName equals the passed image's;
					// if none matches, _Index stays -1.
					int i = 0;
					foreach (IPatientTimepointImage im in _Images)
					{
						if (im.ImageInfo.FileName == image.ImageInfo.FileName)
						{
							_Index = i;
							break;
						}
						++i;
					}
				}

				_Views[0] = FindViewById<TouchImageView>(Resource.Id.imgImageViewer);
				_Views[0].DoubleTap += new GestureListener.GestureListenerEventHandler(imgImageViewer_DoubleTap);
				_Views[0].EnableDragZoomChanged += new EventHandler(imgImageViewer_EnableDragZoomChanged);
				_Views[0].AnimationEnded += new EventHandler(imgImageViewer_AnimationEnded);

				_Views[1] = FindViewById<TouchImageView>(Resource.Id.imgImageViewer2);
				_Views[1].DoubleTap += new GestureListener.GestureListenerEventHandler(imgImageViewer_DoubleTap);
				_Views[1].EnableDragZoomChanged += new EventHandler(imgImageViewer_EnableDragZoomChanged);
				_Views[1].AnimationEnded += new EventHandler(imgImageViewer_AnimationEnded);

				//Create a holding container for the progress bar to display for the first image load 
				_progressDialog = new ProgressDialog(this);
                // Cancelling the dialog only sets _CancelMain; ImageDownloadProgress stops the
                // download at its next update.
                _progressDialog.CancelEvent += new EventHandler(progressDialog_CancelEvent);
				_progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
				_progressDialog.Indeterminate = false;
				_progressDialog.SetCancelable(true);
				_progressDialog.SetTitle("Loading Image");
				//Message to be displayed for the cancel process command 
                _progressDialog.SetMessage("Connecting Wait");

				if (_Images != null && _Images.Count > 1)
				{
					_Views[0].SwipeLeft += new EventHandler(imgImageViewer_SwipeLeft);
					_Views[0].SwipeRight += new EventHandler(imgImageViewer_SwipeRight);

					_Views[1].SwipeLeft += new EventHandler(imgImageViewer_SwipeLeft);
					_Views[1].SwipeRight += new EventHandler(imgImageViewer_SwipeRight);
				}

				RegisterForContextMenu(_Views[0]);
				RegisterForContextMenu(_Views[1]);

				// Both views show the loading placeholder until the first download arrives.
				Bitmap bmp = ((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.ImageLoading)).Bitmap;
				_Views[_Active].SetImage(bmp);
				_Views[_Inactive].SetImage(bmp);

				LoadMainImage(_Index);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

        /// <summary>
        /// Resets the main cancel flag, keeps a neighbour cancel flag only while a neighbour on that
        /// side of index is in flight, then starts the download for index unless that same index is
        /// already in flight.
        /// </summary>
        public void LoadMainImage(int index)
        {
            try
            {
                // Example: with a neighbour in flight at 4 and a new index of 5, a pending left
                // cancel stays set so that neighbour can still be stopped; with a new index of 3
                // it is now on the right, so the left flag is cleared and a pending right flag is
                // kept.
                _CancelLeft = _CancelLeft && _IndexNeighbor >= 0 && _IndexNeighbor < index;
                _CancelRight = _CancelRight && _IndexNeighbor > index;
                _CancelMain = false;
                _Index = index;

                if (_IndexLoading == index || _IndexLoading < 0)
                {
                    _progressDialog.Progress = 0;
                }

                // A second request for the index already loading is skipped, because the pending
                // MainImageLoaded callback will display it.
                if (_IndexLoading != index)
                {
                    IImageInfo2 imageInfo = _Images[index].ImageInfo;
                    Debug.WriteLine("Loading main image '{0}'.", imageInfo.FileName);
                    _IndexLoading = index;
                    // MainImageLoaded receives the result and ImageDownloadProgress receives the
                    // updates, which is also where cancellation happens.
                    DataFactory.GetImageAsync(Program.GetOcean(), imageInfo, image_dimen, image_dimen, Program.GetOceanCache(), MainImageLoaded, ImageDownloadProgress);
                }
                else
                {
                    Debug.WriteLine("Skipped main image load since it's already loading.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

		/// <summary>
		/// Starts the download of the image left of _Index and returns true. It returns false when
		/// there is no such image, it is already loaded, a left cancel is pending, another
		/// neighbour is in flight, or an exception occurs. SetImage uses the result to decide
		/// whether to try the right side.
		/// </summary>
		private bool LoadLeftNeighbor()
		{
			try
			{
				OceanFileCache diskCache = Program.GetOceanCache();
				
				if (_Images != null && _Index > 0 && !ImageLeftLoaded && !_CancelLeft && _IndexNeighbor < 0)
				{
					IImageInfo2 imageInfo = _Images[_Index - 1].ImageInfo;
					Debug.WriteLine("Loading left image '{0}'.", imageInfo.FileName);
					_IndexNeighbor = _Index - 1;
					DataFactory.GetImageAsync(Program.GetOcean(), imageInfo, image_dimen, image_dimen, diskCache, NeighborLoaded, NeighborDownloadProgress);
					return true;
				}
				else
				{
					Debug.WriteLine("Skipping left image load.");
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return false;
		}

		/// <summary>
		/// Mirror of LoadLeftNeighbor for the image right of _Index, with the same conditions and
		/// return value.
		/// </summary>
		private bool LoadRightNeighbor()
		{
			try
			{
				OceanFileCache diskCache = Program.GetOceanCache();
				
				if (_Images != null && _Index < (_Images.Count - 1) && !ImageRightLoaded && !_CancelRight && _IndexNeighbor < 0)
				{
					IImageInfo2 imageInfo = _Images[_Index + 1].ImageInfo;
					Debug.WriteLine("Loading right image '{0}'.", imageInfo.FileName);
					_IndexNeighbor = _Index + 1;
					DataFactory.GetImageAsync(Program.GetOcean(), imageInfo, image_dimen, image_dimen, diskCache, NeighborLoaded, NeighborDownloadProgress);
					return true;
				}
				else
				{
					Debug.WriteLine("Skipping right image load.");
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return false;
		}

		/// <summary>
		/// Completion callback for the main download. A null or empty result leaves bmp null, which
		/// SetImage replaces with the placeholder. The image is marked loaded and the loading index
		/// cleared before the bitmap goes to the UI thread, because Android views may only be
		/// changed there.
		/// </summary>
		private void MainImageLoaded(IOceanAsyncResult<byte[]> result)
		{
                Bitmap bmp = null;
                try
                {
                    if (result != null && result.Result != null && result.Result.Length > 0)
                    {

						bmp = BitmapFactory.DecodeByteArray(result.Result, 0, result.Result.Length);
					}
                    result = null;

                    if (_IndexLoading >= 0)
                    {
                        // Marking it loaded also makes ImageLeftLoaded and ImageRightLoaded skip
                        // this index when it later becomes a neighbour.
                        _Images[_IndexLoading].IsLoaded = true;
                    }
                    _IndexLoading = -1;
                    _CancelMain = false;
                    Debug.WriteLine("Main image loaded.");

                    // Force image view to be updwated on Ui thread.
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

		/// <summary>
		/// Runs on the UI thread. It puts bmp into the active view, hides the progress dialog if it
		/// is up, and then starts at most one neighbour download.
		/// </summary>
		private void SetImage(Bitmap bmp)
		{
			try
			{
				TouchImageView imgActiveTouchImageView = _Views[_Active];

				//Get the imageviewer size using hint width and height (ICS ImageView not returning ACTUAL image size)
				if (imgActiveTouchImageView.HintWidth <= 0)
				{
					// A width of 0 means the view has not been laid out yet, so the inactive
					// view's size is borrowed instead.
					if (imgActiveTouchImageView.Width > 0)
					{
						imgActiveTouchImageView.HintWidth = imgActiveTouchImageView.Width;
					}
					else if (_Views[_Inactive].Width > 0)
					{
						imgActiveTouchImageView.HintWidth = _Views[_Inactive].Width;
					}
				}

				if (imgActiveTouchImageView.HintHeight <= 0)
				{
					if (imgActiveTouchImageView.Height > 0)
					{
						imgActiveTouchImageView.HintHeight = imgActiveTouchImageView.Height;
					}
					else if (_Views[_Inactive].Height > 0)
					{
						imgActiveTouchImageView.HintHeight = _Views[_Inactive].Height;
					}
				}

				if (bmp == null)
				{
					bmp = ((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.ImageLoading)).Bitmap;
				}
				imgActiveTouchImageView.SetImage(bmp);
				bmp = null;

				//remove the progress bar after load 
                if (_progressShowing)
                {
					_progressDialog.Hide();
                    _progressShowing = false;
                }

				// Load the other neighbor. Start with the last swipe direction.
				if (_LastSwipe == enumSwipeDirection.Right)
				{
					if (!LoadLeftNeighbor())
					{
						LoadRightNeighbor();
					}
				}
				else
				{
					if (!LoadRightNeighbor())
					{
						LoadLeftNeighbor();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// One neighbour finished. If the user has meanwhile swiped onto that index, it is shown as
		/// the main image. Otherwise the next missing neighbour is started, so only one neighbour
		/// download is in flight at a time.
		/// </summary>
		private void NeighborLoaded(IOceanAsyncResult<byte[]> result)
		{
			try
			{
				// No awaited neighbour means it was cancelled in NeighborDownloadProgress, so a
				// late result is ignored.
				if (result == null || _IndexNeighbor < 0)
				{
					return;
				}

				_Images[_IndexNeighbor].IsLoaded = true;

				// _Index may have moved since the download began, so the finished index is
				// compared with the current one to decide which side's cancel flag is spent.
				if (_IndexNeighbor < _Index)
				{
					_CancelLeft = false;
					Debug.WriteLine("Left image loaded.");
				}
				if (_IndexNeighbor > _Index)
				{
					_CancelRight = false;
					Debug.WriteLine("Right image loaded.");
				}
				// The user swiped onto the image that was downloading as a neighbour, so it is
				// displayed as soon as it arrives.
				if (_IndexNeighbor == _Index)
				{
					_CancelRight = false;
					_CancelLeft = false;
					Bitmap bmp = null;

					if (result != null && result.Result != null && result.Result.Length > 0)
					{
						bmp = BitmapFactory.DecodeByteArray(result.Result, 0, result.Result.Length);
					}
					// The slot is freed before SetImage runs, so the neighbour loads that SetImage
					// starts are not blocked by this finished download.
					_IndexNeighbor = -1;
					result = null;

					RunOnUiThread(() =>
					{
						SetImage(bmp);
						bmp = null;
					});
				}
				else
				{
					result = null;
					_IndexNeighbor = -1;
					// Each completion starts at most one more download, so neighbours are fetched
					// one at a time until both sides are loaded or cancelled.
					if (!_CancelLeft && ! ImageLeftLoaded)
					{
						LoadLeftNeighbor();
					}
					else if (!_CancelRight && ! ImageRightLoaded)
					{
						LoadRightNeighbor();
					}
					else
					{
						Debug.WriteLine("Done loading left and right images.");

                        // The dialog is hidden on the UI thread once neither side needs another
                        // download.
                        RunOnUiThread(() =>
                        {
                            if (_progressDialog!=null && _progressShowing)
                            {
                                _progressDialog.Hide();
                                _progressShowing = false;
                            }
                        });
                    }
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// A left swipe moves to the next, higher index. It is ignored while drag-zoom is on or at
		/// the end of the list. It marks the left side for cancelling so a download left of the old
		/// position can be stopped.
		/// </summary>
		private void imgImageViewer_SwipeLeft(object sender, EventArgs e)
		{
			try
			{
				Debug.WriteLine("Swiping left");
				if (_Images != null && ! _Views[_Active].EnableDragZoom && _Index < (_Images.Count - 1))
				{
					_CancelLeft = true;
					_LastSwipe = enumSwipeDirection.Left;
					DoSwipeExit(_Index + 1);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// A right swipe moves to the previous, lower index, with the same guards, and marks the
		/// right side for cancelling.
		/// </summary>
		private void imgImageViewer_SwipeRight(object sender, EventArgs e)
		{
			try
			{
				Debug.WriteLine("Swiping right");

				if (_Images != null && ! _Views[_Active].EnableDragZoom && _Index > 0)
				{
					_CancelRight = true;

					_LastSwipe = enumSwipeDirection.Right;
					DoSwipeExit(_Index - 1);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Slides the new active view in from the side opposite the exit. It is called from
		/// imgImageViewer_AnimationEnded after the outgoing view finishes.
		/// </summary>
		private void DoSwipeEnter()
		{
			try
			{
				Animation anim = AnimationUtils.LoadAnimation(this, (_LastSwipe == enumSwipeDirection.Left) ? Resource.Animation.enter_right : Resource.Animation.enter_left);
				anim.Reset();
				anim.RepeatCount = 0;
				_Views[_Active].ClearAnimation();
				_Views[_Active].StartAnimation(anim);
				_Views[_Active].Visibility = ViewStates.Visible;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Order matters: roles are swapped before the exit animation starts on what is now
		/// _Inactive, so imgImageViewer_AnimationEnded can recognise the outgoing view by its id.
		/// The new image is then requested for the newly active view.
		/// </summary>
		private void DoSwipeExit(int indexNew)
		{
			try
			{
				Animation anim = AnimationUtils.LoadAnimation(this, (_LastSwipe == enumSwipeDirection.Left) ? Resource.Animation.exit_left : Resource.Animation.exit_right);
				anim.Reset();
				anim.RepeatCount = 0;
				_Views[_Active].ClearAnimation();
				SwitchActive();
				_Views[_Inactive].StartAnimation(anim);
				LoadMainImage(indexNew);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Main-image downloads are cancelled only from here, by setting e.Cancel on a progress update. A
		/// cancel request therefore takes effect only after the next update, and each flag is
		/// cleared after one use.
		/// </summary>
		private void ImageDownloadProgress(object sender, OceanProgressEventArgs e)
		{
			//If the _IndexLoading is less than the _Index, then the image doesn't need to be loaded.
			//The <dialog> won't cancel unless it received an update AFTER the swipe occurs.

			if (_CancelLeft && _IndexLoading < _Index)
			{
				e.Cancel = true;
				_CancelLeft = false;
				Debug.WriteLine("Cancelled left image load.");

                return;
			}

			if (_CancelRight && _IndexLoading > _Index)
			{
				e.Cancel = true;
				_CancelRight = false;
				Debug.WriteLine("Cancelled right image load.");

                return;
			}

            if (_CancelMain)
            {
				e.Cancel = true;
                _CancelMain = false;

                Debug.WriteLine("Cancelled main image load.");
                return;
            }

			if (_IndexLoading < 0)
			{
				//This situation arises when the image load was canceled by the user. For example, 
				//by backing out of the viewer.
				//Canceling the request stops lower level processing.
				e.Cancel = true;
				Debug.WriteLine("Rogue image load stopped.");

                return;
			}

		    // Only updates for a download still wanted reach the dialog, and the dialog is changed
		    // on the UI thread.
		    RunOnUiThread(() =>
		    {
		        UpdateProgress(e);
		    });

		}

		/// <summary>
		/// Progress callback for neighbour downloads. A neighbour on a side marked for cancelling is
		/// stopped at its next update, and a download no longer awaited is stopped as well.
		/// </summary>
		private void NeighborDownloadProgress(object sender, OceanProgressEventArgs e)
		{
			if (_IndexNeighbor < 0)
			{
				e.Cancel = true;
				return;
			}

			if (_CancelLeft && _IndexNeighbor < _Index)
			{
				e.Cancel = true;
				_CancelLeft = false;
				// Clearing _IndexNeighbor frees the slot, so another neighbour download can be
				// started.
				_IndexNeighbor = -1;
				Debug.WriteLine("Cancelled left image load.");
				return;
			}

			if (_CancelRight && _IndexNeighbor > _Index)
			{
				e.Cancel = true;
				_CancelRight = false;
				_IndexNeighbor = -1;
				Debug.WriteLine("Cancelled right image load.");
			}
		}

		/// <summary>
		/// The dialog is first shown by an update for the main download at the current index, not
		/// by one left over from an earlier position.
		/// </summary>
		private void UpdateProgress(ProgressEventArgs e)
		{
			try
			{
				if (! _progressShowing)
				{
					if (_IndexLoading == _Index)
					{
						_progressDialog.Show();
						_progressShowing = true;
					}
				}

				// With a known total, the bar follows e.Progress against e.Max. With no total (Max
				// 0 or less), the dialog switches to an indeterminate spinner.
				if (_progressDialog.IsShowing && e.Max > 0)
				{
					if (_progressDialog.Max != e.Max)
					{
						_progressDialog.Max = (int)e.Max;
					}
					// Progress outside 0..Max is ignored, so the bar stays where it was.
					if (e.Progress >= 0 && e.Progress <= _progressDialog.Max)
					{
                        // timespan is derived from seconds remaining. Replace it here.
                        TimeSpan timeSpan = TimeSpan.FromSeconds(e.SecondsRemaining);
                        // Example: 125 seconds remaining gives 2m 5s. Hours are not shown, and
                        // under one second the previous message stays.
                        if (timeSpan.Minutes>0 || timeSpan.Seconds > 0)
                        {
                            _progressDialog.SetMessage(string.Format("Downloading...\\r\\n[{0}m {1}s remaining]", timeSpan.Minutes, timeSpan.Seconds));
                        }

                        _progressDialog.Progress = (int) e.Progress;
                    }
				}
				else if (e.Max <= 0)
				{
                    _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// When the outgoing view's exit animation ends, that view is reset to the placeholder and
		/// hidden, and then the new active view is animated in. The end of an enter animation only
		/// triggers a redraw.
		/// </summary>
		private void imgImageViewer_AnimationEnded(object sender, EventArgs e)
		{
			try
			{
				TouchImageView view = (TouchImageView)sender;
				if (view.Id == _Views[_Inactive].Id)
				{
					_Views[_Inactive].SetImage(((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.ImageLoading)).Bitmap);
					_Views[_Inactive].Visibility = ViewStates.Gone;
					GC.Collect(0);
					DoSwipeEnter();
				}
				else
				{
					_Views[_Active].Invalidate();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Toggles drag-zoom: turning it on zooms 2x around the tap point, and turning it off only
		/// clears the flag. Swipes are ignored while it is on.
		/// </summary>
		private void imgImageViewer_DoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
		{
			try
			{
				Debug.WriteLine("DoubleTap, x:{0}, y:{1}", e.X, e.Y);
				bool enable = ! _Views[_Active].EnableDragZoom;
				if (enable)
				{
					_Views[_Active].ZoomAt(2.0F, e.X, e.Y);
				}
				_Views[_Active].EnableDragZoom = enable;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// The background is removed whenever drag-zoom is turned on.
		/// </summary>
		private void imgImageViewer_EnableDragZoomChanged(object sender, EventArgs e)
		{
			try
			{
				if (_Views[_Active].EnableDragZoom)
				{
					_Views[_Active].SetBackgroundDrawable(null);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Back first leaves zoom mode; only a Back pressed outside zoom reaches the default
		/// handling, which closes the activity.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (keyCode == Keycode.Back && _Views[_Active].EnableDragZoom)
				{
					_Views[_Active].EnableDragZoom = false;
					return true;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return base.OnKeyDown(keyCode, e);
		}

        private void progressDialog_CancelEvent(object sender, EventArgs e)
        {
            _CancelMain = true;
        }

		/// <summary>
		/// Sets every cancel flag so pending downloads are stopped at their next progress update.
		/// It releases both images, and unhooks the dialog's cancel handler before dismissing and
		/// disposing the dialog.
		/// </summary>
		protected override void OnDestroy()
		{
			try
			{
				_CancelLeft = true;
				_CancelRight = true;
				_CancelMain = true;
				_Views[_Active].SetImageDrawable(null);
				_Views[_Inactive].SetImageDrawable(null);
				if (_progressDialog != null)
				{
                    _progressDialog.CancelEvent -= new EventHandler(progressDialog_CancelEvent);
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

		#endregion
	}
}
