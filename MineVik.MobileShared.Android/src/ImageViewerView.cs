/*
 * Wraps a TouchImageView in a view group that sizes it to fill the whole group, shows decoded
 * image bytes in it, and switches drag-zoom on and off with double taps. Every layout pass resets
 * the zoom and turns drag-zoom off, so drag-zoom set by a double tap lasts only until the next
 * layout.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.MobileShared.Android
{
    public class ImageViewerView : global::Android.Views.ViewGroup
    {
        TouchImageView image_view;

        public ImageViewerView(Context context) : base(context)
        {
            var currentActivity = Forms.Context as global::Android.App.Activity;

            image_view = new TouchImageView(currentActivity);
            image_view.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            // Subscribed once here; successive double taps alternate between zooming in with drag
            // enabled and turning drag off.
            image_view.DoubleTap += DoubleTap;

            this.AddView(image_view);
        }

        void DoubleTap(object sender, GestureListener.GestureListenerEventArgs e)
        {
            try
            {
                bool is_enable_drag = !image_view.EnableDragZoom;
                if (is_enable_drag)
                {
                    // Zooms by a factor of 2 at the tap's x and the view's vertical middle; the
                    // tap's y is not used. Turning drag off does not undo this zoom.
                    image_view.ZoomAt(2, e.X, image_view.Height / 2);
                }
                image_view.EnableDragZoom = is_enable_drag;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                var widthSpec = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var heightSpec = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                image_view.Measure(widthSpec, heightSpec);
                image_view.Layout(0, 0, r - l, b - t);

                // Any relayout restores the image and disables drag-zoom, so zoom from a double
                // tap does not survive layout. Exceptions in this method are swallowed.
                image_view.Restore();
                image_view.EnableDragZoom = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DecodeByteArray returns null for bytes it cannot decode, and that null is passed on to
        /// the image view.
        /// </summary>
        public void SetImage(byte[] image_data)
        {
            Bitmap image = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length);
            image_view.SetImage(image);
        }
    }
}
