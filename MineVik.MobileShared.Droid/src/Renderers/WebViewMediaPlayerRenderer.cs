/*
 * Hosts a WebViewMediaPlayer in an Android WebView with a default WebChromeClient, a
 * VideoWebViewClient and the element's background color. On disposal it loads about:blank before
 * the base cleanup.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebViewMediaPlayer), typeof(WebViewMediaPlayerRenderer))]
namespace MineVik.MobileShared.Droid.Renderers
{
    public class WebViewMediaPlayerRenderer : WebViewRenderer
    {
        private WebViewMediaPlayer wv;
        /// <summary>
        /// Ensures the blank-page load runs only once, however many times Dispose(true) is called.
        /// </summary>
        private bool disposed;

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
            if (disposing && !disposed)
            {
                disposed = true;
                // Loading a blank page replaces the current page and whatever it was playing.
                Control?.LoadUrl("about:blank");
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the first URL passed to ShouldOverrideUrlLoading into the view and drops every
        /// later one. Returning true means the WebView does not load the URL itself. The flag
        /// belongs to each client instance, and each attach with a control creates a new client.
        /// </summary>
        public class VideoWebViewClient : WebViewClient
        {
            bool allow_load = true;
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                if (allow_load)
                {
                    view.LoadUrl(url);
                    allow_load = false;
                }
                return true;
            }

        }
    }
}
