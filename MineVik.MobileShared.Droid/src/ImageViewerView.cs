/*
 * Fills this view group with a TouchImageView that shows a decoded image. A double tap toggles
 * drag-zoom, and every layout pass returns to the unzoomed view with dragging off.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

using MineVik.Utility;

namespace MineVik.MobileShared.Droid
{
    public class ImageViewerView : ViewGroup
    {
        private TouchImageView image_view;

        public ImageViewerView(Context context) : base(context)
        {
            Android.App.Activity activity = Xamarin.Forms.Forms.Context as Android.App.Activity;
            image_view = new TouchImageView(activity);
            image_view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            image_view.DoubleTap += new GestureListener.GestureListenerEventHandler(DoubleTap);
            AddView(image_view);
        }

        /// <summary>
        /// Switching drag-zoom on zooms 2x at the tap's x position and the view's vertical centre.
        /// Switching it off only disables dragging.
        /// </summary>
        void DoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
        {
            try
            {
                bool enable_drag = !image_view.EnableDragZoom;
                if (enable_drag)
                {
                    image_view.ZoomAt(2.0f, e.X, image_view.Height / 2);
                }
                image_view.EnableDragZoom = enable_drag;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                image_view.Measure(width, height);
                image_view.Layout(0, 0, r - l, b - t);
                // Each layout pass restores the image and turns dragging off, so a resize drops
                // any zoom.
                image_view.Restore();
                image_view.EnableDragZoom = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects encoded image bytes, such as the JPEG returned by TakePhoto.
        /// </summary>
        public void SetImage(byte[] image_data)
        {
            Bitmap photo = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length);
            image_view.SetImage(photo);
        }
    }
}
