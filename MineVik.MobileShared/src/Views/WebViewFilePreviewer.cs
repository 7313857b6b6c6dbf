using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// WebView that shows the document file at Path in the platform's document viewer
	/// (WebViewFilePreviewerRenderer). The methods ask the renderer to reload, zoom or reset
	/// through the events; the renderer reports the document's size in ContentWidth and
	/// ContentHeight.
	/// </summary>
	public class WebViewFilePreviewer : WebView
	{
		public static readonly BindableProperty PathProperty =
			BindableProperty.Create(nameof(Path), typeof(string), typeof(WebViewFilePreviewer), null);

		public string Path
		{
			get { return (string)GetValue(PathProperty); }
			set { SetValue(PathProperty, value); }
		}

		public double ContentWidth { get; set; }

		public double ContentHeight { get; set; }

		public event EventHandler<EventArgs> Refresh;

		/// <summary>
		/// Content is the vertical offset to scroll to, as an int.
		/// </summary>
		public event EventHandler<ContentEventArgs> ScrollTo;

		/// <summary>
		/// Content is the Rectangle of the document to bring into view.
		/// </summary>
		public event EventHandler<ContentEventArgs> ZoomTo;

		public event EventHandler<EventArgs> Reset;

		/// <summary>
		/// Reloads the document at the same Path.
		/// </summary>
		public void RefreshDocument()
		{
			Refresh?.Invoke(this, EventArgs.Empty);
		}

		public void ZoomToRect(Rectangle area)
		{
			ZoomTo?.Invoke(this, new ContentEventArgs { Content = area });
		}

		public void ResetZoom()
		{
			Reset?.Invoke(this, EventArgs.Empty);
		}
	}
}
