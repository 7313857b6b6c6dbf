/*
 * Loads a tooth chart image for one treatment card entry into ViewImage. When the
 * ToothChartViewList feature is supported, it fetches the list of views and adds an "all charted
 * items" entry with an empty ID at the front. That entry's image loads first, and the command
 * loads the image for the view the user picks. Otherwise it requests one image straight away and
 * hides the drop-down. IsContentBusy is set before each request and cleared by ViewImageLoaded, or
 * by the empty-list path.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.Data.Images;
using MineVik.Data.Core.Ocean;
using MineVik.Utility;

using MineVik.MineVik.Resources;
using MineVik.DataModel.TreatmentCard;

namespace MineVik.MineVik.ViewModels
{
	public class ToothChartViewModel : BaseViewModel
	{
		public ICommand ToothChartViewImageSelectedCommand { get; protected set; }

		/// <summary>
		/// Treatment card entry ID passed with every image request.
		/// </summary>
		string _ptceID;

		string view_name;

		List<ToothChartView> _Tooth_Chart_View_List;

		ImageSource view_image;

		bool show_view_list_drop_down;

		public ToothChartViewModel(string ptce_id) : base()
		{
			_ptceID = ptce_id;
			ViewName = " "; //force refreshing of the contentview, so that Xamarin won't permatently disable binding

			if (Program.FeatureSupported(enumAppFeature.ToothChartViewList))
			{
				SetupToothChartViewList();
			}
			else
			{
				IsContentBusy = true;
				this.ContentIndicatorMessage = Strings.ai_loading_image;

				// The older request passes no view ID; only the view-list path uses the Async2
				// variant.
				DataFactory.GetToothChartImageDataForTreatmentCardEntryAsync(Program.GetOcean(), _ptceID, ViewImageLoaded);

				ShowToothChartViewDropDown = false;
			}

			// The command expects a non-null ToothChartView. ViewName changes at once, before the
			// image arrives.
			ToothChartViewImageSelectedCommand = new Xamarin.Forms.Command<ToothChartView>(tooth_chart_view =>
			{
				IsContentBusy = true;
				this.ContentIndicatorMessage = Strings.ai_loading_image;

				ViewName = tooth_chart_view.Name;
				DataFactory.GetToothChartImageDataForTreatmentCardEntryAsync2(Program.GetOcean(), _ptceID, 0, 0, tooth_chart_view.ID, ViewImageLoaded);
			});
		}

		void SetupToothChartViewList()
		{
			ShowToothChartViewDropDown = true;

			IsContentBusy = true;
			this.ContentIndicatorMessage = Strings.ai_loading_image;
			ViewName = " "; //force refreshing of the contentview, so that Xamarin won't permatently disable binding

			global::MineVik.Data.TreatmentCard.DataFactory.GetToothChartViewAsync(Program.GetOcean(), ToothChartViewsCallback);
		}

		/// <summary>
		/// A null or empty list clears busy and leaves ViewName as " " with no image requested.
		/// </summary>
		void ToothChartViewsCallback(IOceanAsyncResult<List<ToothChartView>> ar)
		{
			try
			{
				if (ar != null && ar.Result != null && ar.Result.Count > 0)
				{
					// Inserting at index 0 shifts the items, so ar.Result[0] below is now the "all
					// charted items" entry. The first image
					// shown is therefore for the empty ID.
					ar.Result.Insert(0, new ToothChartView() { Name = Strings.all_charted_items, ID = string.Empty });

					// The list shown is ar.Result itself, including the inserted entry.
					ToothChartViewList = ar.Result;

					ViewName = ar.Result[0].Name;

					DisplayViewImage(ar.Result[0].ID);
				}
				else
				{
					IsContentBusy = false;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		void DisplayViewImage(string view_id)
		{
			IsContentBusy = true;
			this.ContentIndicatorMessage = Strings.ai_loading_image;

			DataFactory.GetToothChartImageDataForTreatmentCardEntryAsync2(Program.GetOcean(), _ptceID, 0, 0, view_id, ViewImageLoaded);
		}

		/// <summary>
		/// An empty or null byte array keeps the previous image but still clears busy. The
		/// FromStream factory builds a new MemoryStream on each call, so the image can be read more
		/// than once.
		/// </summary>
		void ViewImageLoaded(IOceanAsyncResult<byte[]> result)
		{
			if (result != null && result.Result != null && result.Result.Length > 0)
			{
				ViewImage = ImageSource.FromStream(() => new MemoryStream(result.Result));
			}

			IsContentBusy = false;
		}

		/// <summary>
		/// The setter compares references, so changing items inside the same list raises no
		/// notification.
		/// </summary>
		public List<ToothChartView> ToothChartViewList
		{
			get { return _Tooth_Chart_View_List; }
			protected set
			{
				if (_Tooth_Chart_View_List != value)
				{
					_Tooth_Chart_View_List = value;
					OnPropertyChanged("ToothChartViewList");
				}
			}
		}

		public string ViewName
		{
			get { return view_name; }
			protected set
			{
				if (view_name != value)
				{
					view_name = value;
					OnPropertyChanged("ViewName");
				}
			}
		}

		public ImageSource ViewImage
		{
			get { return view_image; }
			set
			{
				if (view_image != value)
				{
					view_image = value;
					OnPropertyChanged("ViewImage");
				}
			}
		}

		public bool ShowToothChartViewDropDown
		{
			get { return show_view_list_drop_down; }
			protected set
			{
				if (show_view_list_drop_down != value)
				{
					show_view_list_drop_down = value;
					OnPropertyChanged("ShowToothChartViewDropDown");
				}
			}
		}
	}
}
