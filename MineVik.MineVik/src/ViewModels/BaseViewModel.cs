using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using MineVik.MobileShared;
using MineVik.Telemetry;
using MineVik.Telemetry.Data;

namespace MineVik.MineVik.ViewModels
{
	/// <summary>
	/// Base of the view models: property change notice, the two busy indicators a
	/// BaseContentPage binds (content and whole page, each with its message), toasts the page
	/// shows, and the page-load record.
	/// </summary>
	public class BaseViewModel : INotifyPropertyChanged
	{
		bool is_content_busy;
		bool is_page_busy;
		bool has_page_cancel_btn;
		string content_indicator_message;
		string page_indicator_message;
		readonly Stopwatch page_load = Stopwatch.StartNew();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// BaseContentPage.SetupToast shows each message as a toast.
		/// </summary>
		public event EventHandler<ContentEventArgs> ToastMessage;

		/// <summary>
		/// Cancels the request the page is busy with.
		/// </summary>
		public CancellationTokenSource CancelToken { get; set; }

		public bool IsContentBusy
		{
			get { return is_content_busy; }
			set { if (is_content_busy != value) { is_content_busy = value; OnPropertyChanged("IsContentBusy"); } }
		}

		public bool IsPageBusy
		{
			get { return is_page_busy; }
			set { if (is_page_busy != value) { is_page_busy = value; OnPropertyChanged("IsPageBusy"); } }
		}

		public bool HasPageCancelBtn
		{
			get { return has_page_cancel_btn; }
			set { if (has_page_cancel_btn != value) { has_page_cancel_btn = value; OnPropertyChanged("HasPageCancelBtn"); } }
		}

		public string ContentIndicatorMessage
		{
			get { return content_indicator_message; }
			set { if (content_indicator_message != value) { content_indicator_message = value; OnPropertyChanged("ContentIndicatorMessage"); } }
		}

		public string PageIndicatorMessage
		{
			get { return page_indicator_message; }
			set { if (page_indicator_message != value) { page_indicator_message = value; OnPropertyChanged("PageIndicatorMessage"); } }
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnToastMessage(string message)
		{
			ToastMessage?.Invoke(this, new ContentEventArgs { Content = message });
		}

		/// <summary>
		/// Sends a screen view with the time since this view model was made.
		/// </summary>
		protected void RecordPageLoad(DoMoPageView page, string viewName)
		{
			_ = TelemetryProcessor.AddTelemetryData(TelemetryDataType.ScreenView,
				new ScreenViewTelemetry { Name = page.ToString(), ResourceLocation = viewName, LoadTime = page_load.Elapsed });
		}
	}
}
