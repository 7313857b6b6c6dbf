/*
 * Shows a local file inside the Android WebView that backs a Xamarin.Forms file-preview element.
 * When an element attaches, the renderer subscribes to its Refresh, ScrollTo, ZoomTo and Reset
 * events, configures the WebView and loads the element's Path. The file is shown in one of three
 * ways, chosen by its extension: images are inlined as base64 data, PDFs open in a bundled pdf.js
 * viewer page with a JavaScript bridge named CDR, and text files are HTML-encoded into a simple
 * page. A later change to Path reloads the content and copies the view's size back to the element.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Path = MineVik.Utility.IO.Path;
using File = MineVik.Utility.IO.File;
using Java.Interop;

[assembly: ExportRenderer(typeof(WebViewFilePreviewer), typeof(MineVik.MobileShared.Android.WebViewFilePreviewerRenderer))]
namespace MineVik.MobileShared.Android
{
    /// <summary>
    /// 文档预览控件渲染类
    /// </summary>
    public class WebViewFilePreviewerRenderer : WebViewRenderer
    {
        /// <summary>
        /// Format template whose {0} receives the HTML-encoded file text, so any markup in a .txt
        /// file shows literally.
        /// </summary>
        private const string txt_html_page = "<html><body><div style=\"font-size: 20px; padding: 15px; text-align: justify;\">{0}</div></body></html>";
        /// <summary>
        /// Set by Dispose and cleared when a new element attaches, so ReloadPage skips a control
        /// that is being disposed.
        /// </summary>
        private bool is_disposed;
        /// <summary>
        /// The attached element, kept so its events can be unsubscribed when the element changes
        /// and its Path read on load.
        /// </summary>
        private WebViewFilePreviewer file_previewer;

        public WebViewFilePreviewerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Detaches from the previously stored previewer before it is replaced, so the old
                // element's events stop reaching this renderer.
                file_previewer.Refresh -= ReloadPage;
                file_previewer.ScrollTo -= ScrollTo;
                file_previewer.ZoomTo -= ZoomTo;
                file_previewer.Reset -= Reset;
            }

            if (e.NewElement != null)
            {
                file_previewer = Element as WebViewFilePreviewer;
                file_previewer.Refresh += ReloadPage;
                file_previewer.ScrollTo += ScrollTo;
                file_previewer.ZoomTo += ZoomTo;
                file_previewer.Reset += Reset;
                is_disposed = false;

                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.SetSupportZoom(true);

                // 禁用长按
                // https://stackoverflow.com/questions/8906582/android-webview-disable-longpress-and-text-select/16278102#16278102
                // https://stackoverflow.com/questions/20021167/android-webview-how-to-disable-long-press
                if ((int)global::Android.OS.Build.VERSION.SdkInt <= 23)
                {
                    Control.LongClickable = false;
                }
                // The Safe Browsing setting exists only from API 26 (O), so it is set only there.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= ((int)global::Android.OS.BuildVersionCodes.O))
                {
                    Control.Settings.SafeBrowsingEnabled = false;
                }

                // LoadContent returns at once on a null or empty path, so an element without a
                // path shows nothing.
                LoadContent(file_previewer.Path);
            }
        }

        protected override void Dispose(bool dispose)
        {
            // Records the disposing argument so ReloadPage skips the reload once disposal has
            // begun.
            is_disposed = dispose;
            base.Dispose(dispose);
        }

        private void ReloadPage(object sender, EventArgs args)
        {
            try
            {
                if (Control != null && !is_disposed)
                {
                    Control.Reload();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void ScrollTo(object sender, ContentEventArgs args)
        {
            if (Control != null)
            {
                // Content must be a boxed int, taken as a vertical pixel offset; the horizontal
                // offset is always 0.
                Control.ScrollTo(0, (int)args.Content);
            }
        }

        private void Reset(object sender, EventArgs args)
        {
        }

        private void ZoomTo(object sender, ContentEventArgs args)
        {
            try
            {
                if (Control != null)
                {
                    // Content must be a Rectangle whose Y counts over all pages stacked and whose
                    // Height is one page.
                    Rectangle ract_area = (Rectangle)args.Content;
                    // Example: Y = 2500 and Height = 1000 give page = 3, and page_y = 2500 - 2000
                    // = 500 inside that page.
                    var page = (int)(ract_area.Y / ract_area.Height) + 1;
                    var page_y = (int)ract_area.Y - ((page - 1) * (int)ract_area.Height);

                    // Builds a pdf.js destination array holding X and page_y at positions 2 and 3,
                    // then asks the viewer to scroll that page into view.
                    string js = "javascript:function ZoomTo() {" +
                                 "var dest = [null, { name: 'ZoomTo' }, " + (int)ract_area.X + ", " + page_y + ", null];" +
                                 "PDFViewerApplication.pdfViewer.scrollPageIntoView({pageNumber: " + page + "," +
                                 "destArray: dest});" +
                                 "}" +
                                 "ZoomTo();";

                    // EvaluateJavascript exists from API 19; older versions run the same
                    // javascript: URL through LoadUrl.
                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 19)
                    {
                        Control.EvaluateJavascript(js, null);
                    }
                    else
                    {
                        Control.LoadUrl(js);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                // Only Path changes are handled, and the surrounding try drops any error from
                // reading or loading the file.
                if (e.PropertyName == WebViewFilePreviewer.PathProperty.PropertyName)
                {
                    if (!string.IsNullOrEmpty(file_previewer.Path))
                    {
                        LoadContent(file_previewer.Path);
                        // These are the native view's current pixel size, not the size of the
                        // document being loaded.
                        file_previewer.ContentWidth = Control.Width;
                        file_previewer.ContentHeight = Control.Height;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void LoadContent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The extension is upper-cased so its case does not matter; any other extension loads
            // nothing and leaves the current page.
            switch (Path.GetExtension(path).ToUpper())
            {
                case ".PNG":
                case ".JPG":
                case ".JPEG":
                case ".BMP":
                case ".GIF":
                    // Overview mode with a wide viewport scales the image to fit the view width.
                    Control.Settings.LoadWithOverviewMode = true;
                    Control.Settings.UseWideViewPort = true;

                    // MimeTypeMap expects the extension lower-case and without the dot, e.g.
                    // ".JPG" becomes "jpg".
                    var mime_type = global::Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLower());
                    // The whole file is read into memory and encoded, then passed with the
                    // "base64" encoding flag.
                    string info = Convert.ToBase64String(System.IO.File.ReadAllBytes(path));
                    Control.LoadData(info, mime_type, "base64");
                    break;
                case ".PDF":
                    // Replaces the current WebViewClient with a plain one before the viewer page
                    // loads.
                    Control.SetWebViewClient(new BaseWebClient());
                    // Exposes the recorder to page scripts as the global object CDR.
                    Control.AddJavascriptInterface(new ContentDimensionRecorder(file_previewer), "CDR");
                    // The path goes into the viewer's file query parameter as it is, without URL
                    // encoding.
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={path}");
                    break;
                case ".TXT":
                    Control.LoadDataWithBaseURL(null, string.Format(txt_html_page, System.Net.WebUtility.HtmlEncode(File.ReadAllText(path))), "text/html", "utf-8", null);
                    break;
                default:
                    break;
            }
        }

        private class BaseWebClient : WebViewClient
        {
            protected WebViewFilePreviewer previewer;

            public BaseWebClient()
            {
            }
        }

        private class PdfViewWebClient : BaseWebClient
        {
            private string file_path;

            public PdfViewWebClient(string path)
            {
                file_path = path;
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                // After the viewer page finishes loading, passes the stored path, wrapped in
                // single quotes, to webViewerLoadCustom.
                view.LoadUrl($"javascript:webViewerLoadCustom('{file_path}')");
            }
        }

        private class PreviewWebViewClient : FormsWebViewClient
        {
            private readonly AndroidX.WebKit.WebViewAssetLoader asset_loader;

            public PreviewWebViewClient(WebViewRenderer renderer) : base(renderer)
            {
                try
                {
                    // Maps /assets/ to the app's assets and /file/ to its internal files
                    // directory; if building fails, asset_loader stays null.
                    asset_loader = new AndroidX.WebKit.WebViewAssetLoader.Builder().
                        AddPathHandler("/assets/", new AndroidX.WebKit.WebViewAssetLoader.AssetsPathHandler(renderer.Context)).AddPathHandler("/file/", new AndroidX.WebKit.WebViewAssetLoader.InternalStoragePathHandler(renderer.Context, renderer.Context.FilesDir)).Build();
                }
                catch (System.Exception)
                {
                }
            }

            // 从https://xamarin.github.io/XamarinComponents/components/WebKit/index.html获取的AndroidX.WebKit命名空间相关类
            public override global::Android.Webkit.WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request)
            {
                // The asset loader returns null for URLs outside its handlers, which lets the
                // WebView load them normally.
                return asset_loader.ShouldInterceptRequest(request.Url);
            }

            // 这个方法在API级别最近的Android实现中被废弃了
            public override global::Android.Webkit.WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, string url)
            {
                return base.ShouldInterceptRequest(view, url);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be registered through AddJavascriptInterface.
        /// </summary>
        private class ContentDimensionRecorder : Java.Lang.Object
        {
            private WebViewFilePreviewer file_previewer;

            public ContentDimensionRecorder(WebViewFilePreviewer previewer)
            {
                file_previewer = previewer;
            }

            /// <summary>
            /// JNI constructor the runtime uses when it wraps an existing Java instance.
            /// </summary>
            public ContentDimensionRecorder(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

            /// <summary>
            /// Both attributes are needed so page script can call
            /// CDR.updateContentDimensions(text).
            /// </summary>
            [global::Android.Webkit.JavascriptInterface, Export("updateContentDimensions")]
            public void UpdateContentDimensions(Java.Lang.String message)
            {
                Dictionary<string, string> dict_vars = new Dictionary<string, string>();

                // Expects key=value pairs separated by ';', e.g. "w=800;h=1200;" gives w→800 and
                // h→1200, and the empty trailing segment is skipped.
                string[] arr_vals = message.ToString().Split(';');

                foreach (string str_val in arr_vals)
                {
                    if (string.IsNullOrEmpty(str_val))
                    {
                        continue;
                    }

                    string[] arr_val_pair = str_val.Split('=');
                    // A repeated key makes Add throw, and a segment without '=' makes the [1]
                    // index throw.
                    dict_vars.Add(arr_val_pair[0], arr_val_pair[1]);
                }
            }
        }
    }
}
