/*
 * Shows the shared ImageViewer's bytes in a native ImageViewerView. The view is created once,
 * given an initial image only when bytes are present, and updated whenever ImageBytes changes.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using c = MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ImageViewerRenderer : ViewRenderer<c.ImageViewer, ImageViewerView>
    {
        /// <summary>
        /// Taken from the element at creation time; later element changes do not update it.
        /// </summary>
        private c.ImageViewer image_viewer;
        private ImageViewerView image_viewer_native;

        protected override void OnElementChanged(ElementChangedEventArgs<c.ImageViewer> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                image_viewer = Element;
                image_viewer_native = new ImageViewerView(Context);
                // Null or empty bytes are skipped at creation, so the native view starts with no
                // image.
                if (image_viewer.ImageBytes != null && image_viewer.ImageBytes.Length > 0)
                {
                    image_viewer_native.SetImage(image_viewer.ImageBytes);
                }
                SetNativeControl(image_viewer_native);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == c.ImageViewer.ImageBytesProperty.PropertyName)
            {
                // On later changes the bytes are passed through unchecked, including null or empty
                // arrays.
                image_viewer_native.SetImage(image_viewer.ImageBytes);
            }
        }
    }
}
