/*
 * Shows a list of patient images one at a time in a full-screen Android view, with swiping between
 * them and double-tap zoom. Two TouchImageView slots take turns: a swipe animates the active slot
 * out, swaps the roles, and loads the new index into the other slot; when the exit animation ends,
 * the old slot is blanked and the new one animates in. Image bytes come from an encrypted temp
 * cache entry, with any stored edit history reapplied, or else from an async download. Only one
 * load is tracked at a time, through _IndexLoading. After the main image is shown, the neighbors
 * on each side are prefetched one after another, and cancel flags checked in the progress callback
 * stop downloads that are no longer wanted.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using MineVik.DataModel.Core.Images;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.Data.Ocean;
using MineVik.Utility;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using MineVik.Utilitys;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.PatientImageGalleryPage), typeof(MineVik.MineVik.Droid.Renderers.PatientImageGalleryPageRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
	/// <summary>
	/// Renderer for PatientImageGalleryPage. All state lives in the fields below and is shared by
	/// the load callbacks, the swipe handlers and the animation handlers.
	/// </summary>
	public class PatientImageGalleryPageRenderer : PageRenderer
	{
        /// <summary>
        /// Shown only when download progress arrives for the image at _Index, and hidden once that
        /// image is set or when neighbor prefetching finishes.
        /// </summary>
        ProgressDialog _progressDialog;
        /// <summary>
        /// Taken from the page. Its order defines what counts as left (lower index) and right
        /// (higher index), and each item's IsLoaded flag decides whether a neighbor still needs
        /// prefetching.
        /// </summary>
        private List<IPatientTimepointImage> _Images;
        /// <summary>
        /// Position of the displayed image in _Images. It stays -1 if OnElementChanged finds no
        /// item whose file name matches the page's image.
        /// </summary>
        private int _Index = -1;
        /// <summary>
        /// Two slots that alternate during a swipe: one animates out while the other receives the
        /// new image.
        /// </summary>
        TouchImageView[] _Views = new TouchImageView[2];
        enum enumImageViews
        {
            one = 0,
            two = 1
        };
        /// <summary>
        /// Set by a swipe to request cancelling a left-side download. It is cleared when that
        /// download is cancelled in ImageDownloadProgress, when a left neighbor finishes, or by
        /// LoadMainImage.
        /// </summary>
        private bool _CancelLeft;
        private bool _CancelRight;
        /// <summary>
        /// Set when the user cancels the progress dialog, and consumed by the next progress report.
        /// </summary>
        private bool _CancelMain;
        enum enumSwipeDirection
        {
            None,
            Left,
            Right
        };
        /// <summary>
        /// _Active and _Inactive start as 0 and 1 and are only ever swapped, so they always name
        /// different slots.
        /// </summary>
        private int _Active;
        private int _Inactive=1;
        /// <summary>
        /// Index of the single load in flight, or -1 when there is none. Starting a main or
        /// neighbor load overwrites it, and the completion callbacks use it to find which item
        /// finished.
        /// </summary>
        private int _IndexLoading=-1;
        /// <summary>
        /// Starts as None, which SetImage treats like a left swipe, so the right neighbor is
        /// prefetched first.
        /// </summary>
        private enumSwipeDirection _LastSwipe;
        private bool _progressShowing = false;        
        Activity activity;
        PatientImageGalleryPage page;
        Android.Views.View view;
        /// <summary>
        /// The larger screen dimension, requested as both width and height, so the image is fetched
        /// large enough for either orientation.
        /// </summary>
        int image_dimen;
        OceanFileCache cache;
        /// <summary>
        /// Picks the activity used for inflating and UI-thread posts, plus the cache handed to each
        /// download.
        /// </summary>
        public PatientImageGalleryPageRenderer(Context context) : base(context)
        {
            this.activity = context as Activity;
            cache = Program.GetOceanCache();
            var height = App.PhonePixelHeight;
            var width = App.PhonePixelWidth;
            // For example, a 1080x1920 screen gives 1920.
            image_dimen = height > width ? (int)height : (int)width;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Runs the setup only when the renderer first gets a page, so the view is inflated and
            // the handlers are attached once.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                page = (PatientImageGalleryPage)Element;
                LayoutInflater inflater = activity.LayoutInflater;
                view = inflater.Inflate(Resource.Layout.PatientImageGalleryPage, this, false);
                
                IPatientTimepointImage image = null;
                if(page.image != null) 
                {
                    image = page.image;
                }
                // Without a starting image there is nothing to show, so the page is closed.
                if(image == null) 
                {
                    page.Finish();
                    return;
                }
                if(page.images != null && page.images.Count > 0) 
                {
                    _Images = page.images;
                    int i = 0;
                    // Finds the start index by comparing file names; the first match wins.
                    foreach(IPatientTimepointImage img in _Images) 
                    {
                        if(img.ImageInfo.FileName == image.ImageInfo.FileName) 
                        {
                            _Index = i;
                            break;
                        }
                        i += 1;
                    }
                }

                _Views[(int)enumImageViews.one] = view.FindViewById<TouchImageView>(Resource.Id.imgImageViewer);
                _Views[(int)enumImageViews.one].DoubleTap += new GestureListener.GestureListenerEventHandler(imgImageViewer_DoubleTap);
                _Views[(int)enumImageViews.one].EnableDragZoomChanged += new EventHandler(imgImageViewer_EnableDragZoomChanged);
                _Views[(int)enumImageViews.one].AnimationEnded += new EventHandler(imgImageViewer_AnimationEnded);

                _Views[(int)enumImageViews.two] = view.FindViewById<TouchImageView>(Resource.Id.imgImageViewer_Secondary);
                _Views[(int)enumImageViews.two].DoubleTap += new GestureListener.GestureListenerEventHandler(imgImageViewer_DoubleTap);
                _Views[(int)enumImageViews.two].EnableDragZoomChanged += new EventHandler(imgImageViewer_EnableDragZoomChanged);
                _Views[(int)enumImageViews.two].AnimationEnded += new EventHandler(imgImageViewer_AnimationEnded);

                // Swipe handlers are attached only when there is more than one image to move
                // between.
                if(_Images != null && _Images.Count > 1) 
                {
                    _Views[(int)enumImageViews.one].SwipeLeft += new EventHandler(imgImageViewer_SwipeLeft);
				    _Views[(int)enumImageViews.one].SwipeRight += new EventHandler(imgImageViewer_SwipeRight);
                    _Views[(int)enumImageViews.two].SwipeLeft += new EventHandler(imgImageViewer_SwipeLeft);
				    _Views[(int)enumImageViews.two].SwipeRight += new EventHandler(imgImageViewer_SwipeRight);
                }

                _progressDialog = new ProgressDialog(activity);
                // The cancel button only raises _CancelMain; the download itself stops at its next
                // progress report.
                _progressDialog.CancelEvent += new EventHandler(progressDialog_CancelEvent);
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                _progressDialog.Indeterminate = false;
                _progressDialog.SetCancelable(true);
                _progressDialog.SetTitle("Loading Image");
                _progressDialog.SetMessage("Please Wait");

                // Both slots show the placeholder until the first image arrives.
                _Views[_Active].SetImage(((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.empty_picture)).Bitmap);
                _Views[_Inactive].SetImage(((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.empty_picture)).Bitmap);

                AddView(view);
                // Loads the image at the start index into the active slot, which begins the load
                // and prefetch chain.
                LoadMainImage(_Index);
            } 
            catch (Exception ex) 
            {
    		    ExceptionHandler.HandleException(ex, true);
		    }
        }
        /// <summary>
        /// True at the last index or when the next item is already loaded. For example, with Count
        /// 5 and _Index 4, 4 &gt;= 4 ends the check before _Images[5] is read.
        /// </summary>
        public bool ImageRightLoaded
        {
            get 
            { 
                return _Index >= _Images.Count-1 || _Images[_Index+1].IsLoaded; 
            }
        }
        /// <summary>
        /// Mirror of ImageRightLoaded: true at index 0 or when the previous item is loaded.
        /// </summary>
        public bool ImageLeftLoaded
        {
            get 
            { 
                return _Index <= 0 || _Images[_Index-1].IsLoaded; 
            }
        }
        /// <summary>
        /// Swaps which slot is shown and which one animates away; DoSwipeExit depends on this
        /// happening before the exit animation starts.
        /// </summary>
        private void SwitchActive()
        {
            int prev = _Inactive;
            _Inactive = _Active;
            _Active = prev;   
        }
        /// <summary>
        /// The inflated layout is a child of this renderer, so it is measured and placed by hand to
        /// fill the renderer's bounds, with positions relative to its own origin.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
    	{
 	        try 
            {

                base.OnLayout(changed, l, t, r, b);

                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                view.Measure(msw, msh);
                view.Layout(0, 0, r - l, b - t);
            }
            catch (Exception ex) 
            {
			    ExceptionHandler.HandleException(ex, true);
		    }
	    }        
        /// <summary>
        /// Makes index the displayed position and starts fetching its bytes, unless that index is
        /// already the one loading. All cancel flags are reset because a new main load starts a new
        /// prefetch round.
        /// </summary>
        public void LoadMainImage(int index)
        {
            try
            {
                _CancelLeft = false;
                _CancelRight = false;
                _CancelMain = false;
                _Index = index;

                // Progress is reset when nothing is loading or when the same index is being
                // reloaded. If another index (such as a neighbor) holds the slot, the bar is left
                // as it is.
                if (_IndexLoading == index || _IndexLoading < 0)
                {
                    _progressDialog.Progress = 0;
                }

                // If the requested index is already loading, for example a neighbor the user just
                // swiped onto, no second request is made; NeighborLoaded shows it when it arrives.
                if (_IndexLoading != index)
                {
                    IImageInfo2 info = _Images[index].ImageInfo;
                    Debug.WriteLine("Loading main image '{0}'.", info.FileName);
                    _IndexLoading = index;

                    // The cache key is the page's prefix plus the name of the image type.
                    string cache_key = page.base_cache_str + info.ImageType.ToString();
                    var cached = Program.GetOceanCache().GetEncryptedTempData<MineVik.Models.CaptureImageInfo>(global::MineVik.Data.Core.FileCache.CacheScope.Server, cache_key);
                    // A cache hit needs non-empty bytes. If edit history JSON is stored, it is
                    // deserialized and the adjustments are reapplied to the bytes before display.
                    if (cached != null && cached.ImageData != null && cached.ImageData.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(cached.EditHistory))
                        {
                            var history = Newtonsoft.Json.JsonConvert.DeserializeObject<IndexedDictionary<global::MineVik.MobileShared.Interfaces.HistoryType, IndexedDictionary<global::MineVik.MobileShared.Interfaces.ImageFilter, string>>>(cached.EditHistory);
                            cached.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(cached.ImageData, history);
                        }

                        // The cached bytes are wrapped as a finished result so they go through the
                        // same callback as a download; this runs synchronously on the caller's
                        // thread.
                        MainImageLoaded(new OceanAsyncResult<byte[]>(cached.ImageData));
                    }
                    else if (!string.IsNullOrEmpty(info.FileName))
                    {
                        // Downloads at image_dimen square. MainImageLoaded receives the bytes, and
                        // ImageDownloadProgress can cancel the download.
                        DataFactory.GetImageAsync(Program.GetOcean(), info, image_dimen, image_dimen, cache, MainImageLoaded, ImageDownloadProgress);
                    }
                    else
                    {
                        // With neither cached data nor a file name, the placeholder is shown.
                        MainImageLoaded(null);
                    }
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
        /// Returns true when a load of the previous image was started or finished synchronously. It
        /// returns false when the current image is the first, the previous one is loaded, the left
        /// side was cancelled, or an exception was handled, so callers can try the right side
        /// instead.
        /// </summary>
        private bool LoadLeftNeighbor()
        {
            try
            {
                if (_Images != null && _Index > 0 && !ImageLeftLoaded && !_CancelLeft)
                {
                    IImageInfo2 info = _Images[_Index - 1].ImageInfo;
                    Debug.WriteLine("Loading left image '{0}'.", info.FileName);
                    // Takes the single load slot; any earlier owner's callbacks are then ignored
                    // through their captured index.
                    _IndexLoading = _Index - 1;

                    string cache_key = page.base_cache_str + info.ImageType.ToString();
                    var cached = Program.GetOceanCache().GetEncryptedTempData<MineVik.Models.CaptureImageInfo>(global::MineVik.Data.Core.FileCache.CacheScope.Server, cache_key);
                    if (cached != null && cached.ImageData != null && cached.ImageData.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(cached.EditHistory))
                        {
                            var history = Newtonsoft.Json.JsonConvert.DeserializeObject<IndexedDictionary<global::MineVik.MobileShared.Interfaces.HistoryType, IndexedDictionary<global::MineVik.MobileShared.Interfaces.ImageFilter, string>>>(cached.EditHistory);
                            cached.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(cached.ImageData, history);
                        }

                        // A cache hit completes at once, so NeighborLoaded can start the next
                        // neighbor load before this method returns.
                        NeighborLoaded(new OceanAsyncResult<byte[]>(cached.ImageData));
                    }
                    else if (!string.IsNullOrEmpty(info.FileName))
                    {
                        // The result is used only while this neighbor still holds the slot.
                        int neighbor = _IndexLoading;
                        // After the slot has been given to another load, progress reports from
                        // this download set Cancel so it stops.
                        DataFactory.GetImageAsync(Program.GetOcean(), info, image_dimen, image_dimen, cache, (IOceanAsyncResult<byte[]> r) => { if (_IndexLoading == neighbor) NeighborLoaded(r); }, (s, a) => { if (_IndexLoading == neighbor) ImageDownloadProgress(s, a); else a.Cancel = true; });
                    }
                    else
                    {
                        NeighborLoaded(null);
                    }

                    // True also when NeighborLoaded(null) ran, so callers do not fall back to the
                    // other side.
                    return true;
                }
                Debug.WriteLine("Skipping left image load.");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return false;
        }
        /// <summary>
        /// Mirror of LoadLeftNeighbor for the next image; it returns false at the last index, when
        /// that image is loaded, or when the right side was cancelled.
        /// </summary>
        private bool LoadRightNeighbor()
        {
            try
            {
                if (_Images != null && _Index < _Images.Count - 1 && !ImageRightLoaded && !_CancelRight)
                {
                    IImageInfo2 info = _Images[_Index + 1].ImageInfo;
                    Debug.WriteLine("Loading right image '{0}'.", info.FileName);
                    _IndexLoading = _Index + 1;

                    string cache_key = page.base_cache_str + info.ImageType.ToString();
                    var cached = Program.GetOceanCache().GetEncryptedTempData<MineVik.Models.CaptureImageInfo>(global::MineVik.Data.Core.FileCache.CacheScope.Server, cache_key);
                    if (cached != null && cached.ImageData != null && cached.ImageData.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(cached.EditHistory))
                        {
                            var history = Newtonsoft.Json.JsonConvert.DeserializeObject<IndexedDictionary<global::MineVik.MobileShared.Interfaces.HistoryType, IndexedDictionary<global::MineVik.MobileShared.Interfaces.ImageFilter, string>>>(cached.EditHistory);
                            cached.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(cached.ImageData, history);
                        }

                        NeighborLoaded(new OceanAsyncResult<byte[]>(cached.ImageData));
                    }
                    else if (!string.IsNullOrEmpty(info.FileName))
                    {
                        // The result is used only while this neighbor still holds the slot.
                        int neighbor = _IndexLoading;
                        // Same guard as the left side: this result is used only while its index
                        // still holds the slot.
                        DataFactory.GetImageAsync(Program.GetOcean(), info, image_dimen, image_dimen, cache, (IOceanAsyncResult<byte[]> r) => { if (_IndexLoading == neighbor) NeighborLoaded(r); }, (s, a) => { if (_IndexLoading == neighbor) ImageDownloadProgress(s, a); else a.Cancel = true; });
                    }
                    else
                    {
                        NeighborLoaded(null);
                    }

                    return true;
                }
                Debug.WriteLine("Skipping right image load.");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return false;
        }
        /// <summary>
        /// Decodes the bytes on the callback's thread, marks the item loaded, frees the load slot,
        /// and posts display to the UI thread.
        /// </summary>
        void MainImageLoaded(IOceanAsyncResult<byte[]> result)
        {
            Bitmap bmp;
            try
            {
                bmp = null;
                if (result != null && result.Result != null && result.Result.Length > 0)
                {
                    // Empty or missing bytes leave bmp null, and SetImage then uses the
                    // placeholder.
                    bmp = BitmapFactory.DecodeByteArray(result.Result, 0, result.Result.Length);
                }

                // The item is marked loaded even when no bytes came back, so the prefetch logic
                // does not request it again.
                _Images[_IndexLoading].IsLoaded = true;
                _IndexLoading = -1;
                _CancelMain = false;
                Debug.WriteLine("Main image loaded.");

                // Callbacks can come from a background thread, while views may only be changed on
                // the UI thread.
                activity.RunOnUiThread(() =>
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
        /// Runs on the UI thread. It puts the bitmap, or the placeholder, into the active slot,
        /// hides the dialog, then starts prefetching.
        /// </summary>
        void SetImage(Bitmap bmp)
        {
            try
            {
                TouchImageView view = _Views[_Active];

                if (bmp == null)
                {
                    bmp = ((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.empty_picture)).Bitmap;
                }
                view.SetImage(bmp);
                bmp = null;

                // hide wait progress bar
                if (_progressShowing)
                {
                    _progressDialog.Hide();
                    _progressShowing = false;
                }

                // After a right swipe the user is moving toward lower indexes, so the left
                // neighbor is fetched first; otherwise the right one is. If the first side reports
                // false, the other side is tried. For example, at the last index after a left
                // swipe, LoadRightNeighbor returns false and the left neighbor loads.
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
        /// Completion for a neighbor load, also reached from a cache hit. _IndexLoading tells which
        /// item finished and where it lies relative to _Index.
        /// </summary>
        void NeighborLoaded(IOceanAsyncResult<byte[]> result)
        {
            try
            {
                // Marked even on an empty result, so a neighbor that fails is not retried in this
                // round.
                _Images[_IndexLoading].IsLoaded = true;

                if (_IndexLoading < _Index)
                {
                    Debug.WriteLine("Left image loaded.");
                    _CancelLeft = false;
                }
                if (_IndexLoading > _Index)
                {
                    Debug.WriteLine("Right image loaded.");
                    _CancelRight = false;
                }

                // The user swiped onto this neighbor while it was loading. For example, at index 3
                // with index 4 loading, a left swipe calls LoadMainImage(4), which skips the
                // request; the bytes for 4 then arrive here with _Index also 4 and are shown.
                if (_IndexLoading == _Index)
                {
                    _CancelRight = false;
                    _CancelLeft = false;

                    Bitmap bmp = null;
                    if (result != null && result.Result != null && result.Result.Length > 0)
                    {
                        bmp = BitmapFactory.DecodeByteArray(result.Result, 0, result.Result.Length);
                    }
                    _IndexLoading = -1;

                    activity.RunOnUiThread(() =>
                    {
                        SetImage(bmp);
                        bmp = null;
                    });

                    return;
                }

                // Frees the slot, then prefetches one neighbor at a time, left before right, each
                // completion starting the next.
                _IndexLoading = -1;
                if (!_CancelLeft && !ImageLeftLoaded)
                {
                    LoadLeftNeighbor();
                }
                else if (!_CancelRight && !ImageRightLoaded)
                {
                    LoadRightNeighbor();
                }
                else
                {
                    // Both neighbors are loaded or cancelled; the dialog is hidden on the UI
                    // thread.
                    Debug.WriteLine("Done loading left and right images.");
                    ((Activity)Context).RunOnUiThread(delegate ()
                    {
                        if (_progressDialog != null && _progressShowing)
                        {
                            _progressDialog.Hide();
                            _progressShowing = false;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Moves to the next higher index. It is ignored while drag or zoom is on or at the last
        /// image.
        /// </summary>
        void imgImageViewer_SwipeLeft(object sender, EventArgs e)
        {
            try
            {
                Debug.WriteLine("Swiping left");
                if (_Images != null && !_Views[_Active].EnableDragZoom && _Index < _Images.Count - 1)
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
        /// Moves to the next lower index. It is ignored while drag or zoom is on or at the first
        /// image.
        /// </summary>
        void imgImageViewer_SwipeRight(object sender, EventArgs e)
        {
            try
            {
                Debug.WriteLine("Swiping right");
                if (_Images != null && !_Views[_Active].EnableDragZoom && _Index > 0)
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
        /// Called when the exit animation ends. It slides the now-active slot in from the side that
        /// matches the swipe and makes it visible.
        /// </summary>
        void DoSwipeEnter()
        {
            try
            {
                Android.Views.Animations.Animation translateAnimation = AnimationUtils.LoadAnimation(Context, _LastSwipe == enumSwipeDirection.Left ? Resource.Animation.push_left_in : Resource.Animation.push_right_in);
                translateAnimation.Reset();
                translateAnimation.RepeatCount = 0;
                _Views[_Active].ClearAnimation();
                _Views[_Active].StartAnimation(translateAnimation);
                _Views[_Active].Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// The order matters. The shown slot's animation is cleared, the roles are swapped so that
        /// slot becomes inactive, and it is animated out. The new index then loads into the slot
        /// that is now active. AnimationEnded later recognizes the exiting slot by its Id.
        /// </summary>
        void DoSwipeExit(int indexNew)
        {
            try
            {
                Android.Views.Animations.Animation translateAnimation = AnimationUtils.LoadAnimation(Context, _LastSwipe == enumSwipeDirection.Left ? Resource.Animation.push_left_out : Resource.Animation.push_right_out);
                translateAnimation.Reset();
                translateAnimation.RepeatCount = 0;
                _Views[_Active].ClearAnimation();
                SwitchActive();
                _Views[_Inactive].StartAnimation(translateAnimation);

                LoadMainImage(indexNew);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Runs for each progress report of a main download; for neighbor downloads it runs only
        /// while they hold the slot. The checks are ordered, and each consumed cancel flag is
        /// cleared so it stops only one download.
        /// </summary>
        void ImageDownloadProgress(object sender, OceanProgressEventArgs e)
        {
            try
            {
                // A left cancel applies only when the load in flight is to the left of the current
                // index.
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
                // Reached only when no side-specific cancel applied, so the dialog's cancel stops
                // whatever load is reporting.
                if (_CancelMain)
                {
                    e.Cancel = true;
                    _CancelMain = false;
                    Debug.WriteLine("Cancelled main image load.");
                    return;
                }
                // A download still reporting after its slot was freed belongs to no tracked load,
                // so it is stopped.
                if (_IndexLoading < 0)
                {
                    e.Cancel = true;
                    Debug.WriteLine("Rogue image load stopped.");
                    return;
                }

                ((Activity)Context).RunOnUiThread(() =>
                {
                    UpdateProgress(e);
                });
                

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Opens the dialog only for the current image's download. Once it is open, any reporting
        /// load updates it.
        /// </summary>
        void UpdateProgress(ProgressEventArgs e)
        {
            try
            {
                if (!_progressShowing && _IndexLoading == _Index)
                {
                    _progressDialog.Show();
                    _progressShowing = true;
                }

                // A known size sets the bar's maximum, and progress is applied only within 0 to
                // Max. For example, Max 2048 with Progress 512 shows a quarter-full bar, and 75
                // seconds remaining reads as 1m 15s.
                if (_progressDialog.IsShowing && e.Max > 0)
                {
                    if (_progressDialog.Max != e.Max) _progressDialog.Max = (int)e.Max;

                    if (e.Progress >= 0 && e.Progress <= _progressDialog.Max)
                    {
                        TimeSpan span = TimeSpan.FromSeconds(e.SecondsRemaining);
                        // Only the minutes and seconds parts of the time span are shown, and the
                        // message is left unchanged when both are zero.
                        if (span.Minutes > 0 || span.Seconds > 0)
                        {
                            _progressDialog.SetMessage(String.Format("Downloading...\\r\\n[{0}m {1}s remaining]", span.Minutes, span.Seconds));
                        }
                        _progressDialog.Progress = (int)e.Progress;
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
        /// Handles both slots. When the exiting, inactive slot finishes, it gets the placeholder
        /// and is hidden, and the enter animation starts. When the active slot's animation
        /// finishes, it is only redrawn.
        /// </summary>
        void imgImageViewer_AnimationEnded(object sender, EventArgs e)
        {
            try
            {
                if (((TouchImageView)sender).Id == _Views[_Inactive].Id)
                {
                    _Views[_Inactive].SetImage(((BitmapDrawable)Resources.GetDrawable(Resource.Drawable.empty_picture)).Bitmap);
                    _Views[_Inactive].Visibility = ViewStates.Gone;
                    // Releases the old large bitmap promptly before the next image is decoded.
                    System.GC.Collect(0); // manual 'hint' to GC: only needs to clean up Gen0 objects.
                    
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
        /// Toggles drag and zoom on the active slot. Turning it on also zooms 2x at the tap point;
        /// turning it off only clears the flag.
        /// </summary>
        void imgImageViewer_DoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
        {
            try
            {
                Debug.WriteLine("DoubleTap, x:{0}, y:{1}", e.X, e.Y);
                // While drag and zoom is on, the swipe handlers ignore swipes, so the user can pan
                // the image.
                bool enabled = !_Views[_Active].EnableDragZoom;
                if (enabled)
                {
                    _Views[_Active].ZoomAt(2f, e.X, e.Y);
                }
                _Views[_Active].EnableDragZoom = enabled;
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
                // The background is removed only when drag and zoom turns on.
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
        /// Back first leaves zoom mode and consumes the key. Otherwise the default handling
        /// applies.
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
        /// <summary>
        /// Only raises the flag; the running download is stopped at its next progress report.
        /// </summary>
        void progressDialog_CancelEvent(object sender, EventArgs e)
        {
            _CancelMain = true;
        }

        /// <summary>
        /// On every window visibility change, the active slot is cleared and the current index is
        /// reloaded. The null check skips this before OnElementChanged has found the views, and
        /// LoadMainImage still skips the request if that index is already loading.
        /// </summary>
        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);

            if (_Views[_Active] != null)
            {
                _Views[_Active].SetImage(null);
                LoadMainImage(_Index);
            }
        }
    }

}
