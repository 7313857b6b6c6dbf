/*
 * Shows two of a patient's images side by side. The constructor loads the patient's timepoints and
 * sorts them oldest first. It fills the left side with the first timepoint and, once that
 * finishes, the right side with the last, and only then raises InitialPageLoadFinished; with no
 * timepoints that event is raised at once. Later, each side changes through its timepoint command,
 * which lists that timepoint's images with square thumbnails on a worker thread. Choosing a
 * thumbnail fetches the full image at page size and hands it out through LeftImageLoaded or
 * RightImageLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.Utility;
using Xamarin.Forms;
using DataFactory = MineVik.Data.Images.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Two images of one patient side by side: each side picks a timepoint, lists its thumbnails and
    /// loads the chosen image at screen size. At first the left side shows the oldest timepoint and
    /// the right side the newest.
    /// </summary>
    public class SideBySideViewModel : BaseViewModel
    {
        readonly string patient_id;
        /// <summary>
        /// The side of a square thumbnail is 27% of the shorter page side, for example 108 for a
        /// 400 by 700 page.
        /// </summary>
        readonly int thumb_size;
        List<ITimepoint> timepoints = new List<ITimepoint>();
        string left_selection, right_selection;
        List<IPatientTimepointImage> left_images, right_images;
        bool left_busy, right_busy;

        public event EventHandler<EventArgs> InitialPageLoadFinished;
        public event EventHandler<ContentEventArgs> LeftImageLoaded, RightImageLoaded;

        public SideBySideViewModel(string patient_id)
        {
            this.patient_id = patient_id;
            thumb_size = (int)(Math.Min(App.PageWidth, App.PageHeight) * 0.27);
            TimepointSelectionLeft = TimepointSelectionRight = Strings.btn_select;
            LeftTimepointOptionSelectedCommand = new Command<ITimepoint>(tp => LoadSide(tp, true, null));
            RightTimepointOptionSelectedCommand = new Command<ITimepoint>(tp => LoadSide(tp, false, null));

            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            DataFactory.GetPatientTimePointsAsync(Program.GetOcean(), patient_id, ar =>
            {
                IsContentBusy = false;
                // Sorting by DateTime makes First the oldest timepoint and Last the newest. A
                // failed or empty load gives an empty list.
                timepoints = (ar != null && ar.Result != null) ? ar.Result.OrderBy(x => x.DateTime).ToList() : new List<ITimepoint>();
                OnPropertyChanged("TimepointItemsSource");
                if (timepoints.Count == 0)
                {
                    Finished();
                    return;
                }
                // The right side starts only in the left side's completion callback, so the two
                // loads never overlap and Finished runs after both. With a single timepoint, both
                // sides show it.
                LoadSide(timepoints.First(), true, () => LoadSide(timepoints.Last(), false, Finished));
            });
        }

        void Finished()
        {
            // Handlers run on the main thread, whatever thread Finished was called from.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (InitialPageLoadFinished != null)
                    InitialPageLoadFinished(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Lists a timepoint's images with thumbnails on one side.
        /// </summary>
        void LoadSide(ITimepoint tp, bool left, Action done)
        {
            // A null timepoint leaves the side, its label and its busy flag untouched, and done is
            // not called.
            if (tp == null)
                return;
            // The label is the timepoint's date in the locale's short date pattern, then " - ",
            // then its description.
            string selection = tp.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + tp.Description;
            if (left) { TimepointSelectionLeft = selection; IsLeftContentBusy = true; }
            else { TimepointSelectionRight = selection; IsRightContentBusy = true; }
            ThreadPool.QueueUserWorkItem(() =>
            {
                List<IPatientTimepointImage> images = null;
                try
                {
                    // If the image list cannot be read, the exception is handled and the side gets
                    // null. If only the thumbnail fetch fails, the side still gets the list.
                    images = DataFactory.GetImageInfo3ByTimepoint(Program.GetOcean(), tp.ID) ?? new List<IPatientTimepointImage>();
                    DataFactory.GetImages(Program.GetOcean(), patient_id, images, thumb_size, thumb_size, true, true, Program.GetOceanCache(), null);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                // The busy flag is cleared whether or not loading failed, and done runs after it.
                if (left) { ImagesItemsSourceLeft = images; IsLeftContentBusy = false; }
                else { ImagesItemsSourceRight = images; IsRightContentBusy = false; }
                if (done != null)
                    done();
            });
        }

        public void LeftImageSelected(IPatientTimepointImage image)
        {
            LoadImage(image, true);
        }

        public void RightImageSelected(IPatientTimepointImage image)
        {
            LoadImage(image, false);
        }

        void LoadImage(IPatientTimepointImage image, bool left)
        {
            DataFactory.GetImageAsync(Program.GetOcean(), image.ImageInfo, (int)App.PageWidth, (int)App.PageHeight, Program.GetOceanCache(), ar =>
            {
                // The side is chosen from the flag when the result arrives. No event is raised
                // when the fetch returns nothing or no handler is attached.
                var handler = left ? LeftImageLoaded : RightImageLoaded;
                if (ar != null && ar.Result != null && handler != null)
                    handler(this, new ContentEventArgs { Content = ar.Result });
            });
        }

        public ICommand LeftTimepointOptionSelectedCommand { get; protected set; }
        public ICommand RightTimepointOptionSelectedCommand { get; protected set; }

        public List<ITimepoint> TimepointItemsSource { get { return timepoints; } }
        public string TimepointSelectionLeft { get { return left_selection; } protected set { left_selection = value; OnPropertyChanged("TimepointSelectionLeft"); } }
        public string TimepointSelectionRight { get { return right_selection; } protected set { right_selection = value; OnPropertyChanged("TimepointSelectionRight"); } }
        public List<IPatientTimepointImage> ImagesItemsSourceLeft { get { return left_images; } protected set { left_images = value; OnPropertyChanged("ImagesItemsSourceLeft"); } }
        public List<IPatientTimepointImage> ImagesItemsSourceRight { get { return right_images; } protected set { right_images = value; OnPropertyChanged("ImagesItemsSourceRight"); } }
        public bool IsLeftContentBusy { get { return left_busy; } protected set { left_busy = value; OnPropertyChanged("IsLeftContentBusy"); } }
        public bool IsRightContentBusy { get { return right_busy; } protected set { right_busy = value; OnPropertyChanged("IsRightContentBusy"); } }
    }
}
