/*
 * Sets up the native WebView for a WebViewMediaPlayer with a default chrome client, a client that
 * loads only the first navigation it is asked about, and the element's background color. On
 * dispose it navigates to about:blank.
 */
using Android.Webkit;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MobileShared.Android.Renderers
{
	public class WebViewMediaPlayerRenderer : WebViewRenderer
	{
		WebViewMediaPlayer wv;

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged(e);

			if (Control != null && Element != null)
			{
			wv = (WebViewMediaPlayer)Element;
				
			Control.SetWebChromeClient(new WebChromeClient());
			Control.SetWebViewClient(new VideoWebViewClient());
			Control.SetBackgroundColor(wv.BackgroundColor.ToAndroid());
		}
		}

		

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Loading a blank page unloads the current content before the view is released.
				Control?.LoadUrl("about:blank");
			}
			base.Dispose(disposing);
		}
		public class VideoWebViewClient : WebViewClient
		{
			private bool allow_load = true;
			/// <summary>
			/// Returning true tells the WebView that the app handled the URL. The first request is
			/// loaded by hand, and every later one is dropped because allow_load stays false for
			/// this client's lifetime.
			/// </summary>
			public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
			{
				if(allow_load)
				{
					view.LoadUrl(url);
					allow_load = false;
				}
				return true;
			}
		}
	}
}
