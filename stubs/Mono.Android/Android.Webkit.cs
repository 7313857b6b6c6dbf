// Stand-in for Android.Webkit and the framework's Android.Resource ids of Mono.Android: a web view
// keeps the page it was given and its clients; there is no browser engine here, so no page is
// rendered or scripts run. MIME types come from a file-extension table.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool JavaScriptEnabled { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool SafeBrowsingEnabled { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool SupportZoom { get; private set; }
		public void SetSupportZoom(bool support) => SupportZoom = support;
	}

	public class WebView : View
	{
		internal WebViewClient Client;
		internal WebChromeClient ChromeClient;
		internal readonly Dictionary<string, Java.Lang.Object> JavascriptInterfaces = new Dictionary<string, Java.Lang.Object>();

		public WebView(Context context) : base(context) { }
		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Data { get; private set; }

		public void SetWebViewClient(WebViewClient client) => Client = client;
		public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;
		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => JavascriptInterfaces[interfaceName] = obj;

		/// <summary>
		/// Unlike Android, which loads the page asynchronously and reports it later, this raises
		/// OnPageFinished at once, before LoadUrl returns. It never asks the client's
		/// ShouldOverrideUrlLoading or ShouldInterceptRequest.
		/// </summary>
		public void LoadUrl(string url)
		{
			Url = url;
			Client?.OnPageFinished(this, url);
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			Data = data;
			Url = "data:" + mimeType;
			Client?.OnPageFinished(this, Url);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Data = data;
			Url = baseUrl ?? "about:blank";
			Client?.OnPageFinished(this, Url);
		}

		public void Reload() { if (Url != null) Client?.OnPageFinished(this, Url); }
		/// <summary>
		/// The script is never run, and the callback is never called, whereas Android runs the
		/// script and hands its result to the callback.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback) { }
	}

	public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, System.IO.Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
		public string MimeType { get; }
		public string Encoding { get; }
		public System.IO.Stream Data { get; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public WebViewClient() { }
		protected WebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
	}

	public class WebChromeClient : Java.Lang.Object { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute { }

	public class MimeTypeMap : Java.Lang.Object
	{
		/// <summary>
		/// Any extension outside this short table gives null, although Android knows many more
		/// types.
		/// </summary>
		static readonly Dictionary<string, string> s_types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
			["tif"] = "image/tiff", ["tiff"] = "image/tiff", ["svg"] = "image/svg+xml", ["pdf"] = "application/pdf",
			["txt"] = "text/plain", ["htm"] = "text/html", ["html"] = "text/html", ["xml"] = "text/xml", ["csv"] = "text/csv",
			["rtf"] = "application/rtf", ["doc"] = "application/msword",
			["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
			["zip"] = "application/zip", ["mp4"] = "video/mp4", ["mov"] = "video/quicktime", ["mp3"] = "audio/mpeg", ["wav"] = "audio/x-wav",
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		public string GetMimeTypeFromExtension(string extension) =>
			extension != null && s_types.TryGetValue(extension.TrimStart('.'), out var type) ? type : null;

		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url)) return string.Empty;
			string path = url.Split('#', '?')[0];
			string name = path.Substring(path.LastIndexOf('/') + 1);
			int dot = name.LastIndexOf('.');
			return dot >= 0 ? name.Substring(dot + 1) : string.Empty;
		}
	}
}

namespace Android
{
	/// <summary>The framework's own resource ids.</summary>
	public static class Resource
	{
		public static class Attribute
		{
			public const int StateChecked = 16842912;
			public const int StateEnabled = 16842910;
			public const int StatePressed = 16842919;
			public const int ColorControlHighlight = 16843820;
		}

		public static class Color
		{
			public const int Transparent = 17170445;
		}

		public static class Id
		{
			public const int Empty = 16908292;
		}
	}
}
