/*
 * Hosts an ImageViewerView native control for an ImageViewer. The element's ImageBytes are pushed
 * into it once at creation when non-empty, and again whenever ImageBytesProperty changes.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Android.Renderers
{
	public class ImageViewerRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<ImageViewer, ImageViewerView>
	{
		ImageViewer image_viewer;
		ImageViewerView image_viewer_native;

		protected override void OnElementChanged(ElementChangedEventArgs<ImageViewer> e)		//Important, a call to the base method must be made!!!
		{
			base.OnElementChanged(e);

			if (Control == null)
			{
				// Element and native view are cached here once and reused by
				// OnElementPropertyChanged.
				image_viewer = Element as ImageViewer;
				image_viewer_native = new ImageViewerView(Context);
				// Null or zero-length bytes leave the native view without an image at creation.
				if (image_viewer.ImageBytes != null && image_viewer.ImageBytes.Length > 0)
				{
					image_viewer_native.SetImage(image_viewer.ImageBytes);
				}
				SetNativeControl(image_viewer_native);
				
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == ImageViewer.ImageBytesProperty.PropertyName)
			{
				// Property changes pass the bytes through without the empty check used at
				// creation.
				image_viewer_native.SetImage(image_viewer.ImageBytes);
			}
		}
		
	}
}
