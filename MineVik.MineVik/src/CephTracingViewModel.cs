/*
 * Loads a patient image with its cephalometric tracing and builds the measurement labels and
 * measurement table that go with them. The constructor takes the image bytes from the file cache,
 * or downloads them when the cache has none, and only once bytes exist does it request ceph data
 * for the selected analysis. That callback sets the image size, tracing SVG and label list, builds
 * the label SVG, sizes the frames on the first load only, and then requests the measurement rows.
 * The rows callback fills either the grouped or the flat table on the main thread and clears the
 * busy flag. AnalysisSelected reruns the chain from the ceph data step, and UpdateMeasurements
 * rebuilds the label SVG at a new tracing_scale, which BuildMeasurementsSvg and GetTextBounds both
 * read.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Images;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik
{
    public class CephTracingViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Set by CalculateFrameDimensions, so frame sizes and UpdateImages happen for the first
        /// ceph data load only and not when another analysis is picked.
        /// </summary>
        private bool frame_built = false;
        private double image_width;
        private double image_height;
        private double meas_image_width;
        private double meas_image_height;
        /// <summary>
        /// Backing for MeasurementsGrouped, which decides whether rows go to TableGroupSource or
        /// TableSource.
        /// </summary>
        private bool group_measurements = false;

        /// <summary>
        /// The four frame sizes are computed once in CalculateFrameDimensions and raise no change
        /// notification, so views read them when UpdateImages fires.
        /// </summary>
        public double PortraitFrameWidth { get; protected set; }
        public double PortraitFrameHeight { get; protected set; }
        public double LandscapeFrameWidth { get; protected set; }
        public double LandscapeFrameHeight { get; protected set; }

        /// <summary>
        /// Multiplier from image pixel space to label SVG space; it starts at 1 so the first label
        /// SVG matches the image size, and only UpdateMeasurements changes it.
        /// </summary>
        private double tracing_scale = 1f;
        
        private byte[] image_source;
        private string svg_image_source;
        private string svg_measurements_source;
        private string analysis_title;

        private IAvailableAnalysis analysis_selected;
        private IPatientTimepointImage patient_image;
        private List<IAvailableAnalysis> analyses_source = null;
        /// <summary>
        /// Label list from the ceph data; BuildMeasurementsSvg rewrites each item's RenderPos and
        /// NextDownPos in place on every build, so UpdateMeasurements can rescale without fetching
        /// again.
        /// </summary>
        private List<CephMeasurement> measurements = null;
        private ObservableRangeCollection<Grouping<string, CephMeasurementCellItem>> measurement_table_group_source = null;
        private ObservableRangeCollection<CephMeasurementCellItem> measurement_table_source = null;

        /// <summary>
        /// The event emitted when the image data has been loaded
        /// </summary>
        public event EventHandler<EventArgs> UpdateImages;

        #endregion Members

        #region Constructor    

        /// <summary>
        /// Expects image.ImageInfo.Analyses to hold at least one entry, because the first one
        /// becomes the selected analysis.
        /// </summary>
        public CephTracingViewModel(IPatientTimepointImage image)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_tracing;

            patient_image = image;
            AnalysesSource = patient_image.ImageInfo.Analyses;
            analysis_selected = AnalysesSource[0];

            AnalysisTitle = analysis_selected.Name;

            TableGroupSource = new ObservableRangeCollection<Grouping<string, CephMeasurementCellItem>>();
            TableSource = new ObservableRangeCollection<CephMeasurementCellItem>();

            OceanFileCache cache = Program.GetOceanCache();

            // The larger phone pixel dimension is requested for both width and height, so one
            // image covers either orientation; a 1080 x 1920 screen asks for 1920 x 1920.
            int size = (int)((App.PhonePixelHeight > App.PhonePixelWidth) ? App.PhonePixelHeight : App.PhonePixelWidth);

            ImageSource = cache.GetImageFile(patient_image.ImageInfo, size, size);
            // A cache miss (null or zero bytes) downloads first, and the ceph data is requested
            // from ImageLoadedCallback only after bytes arrive; a hit goes straight to the ceph
            // data.
            if (ImageSource == null || ImageSource.Length == 0)
            {
                DataFactory.GetImageAsync(Program.GetOcean(), patient_image.ImageInfo, size, size, cache, ImageLoadedCallback);
            }
            else
            {
                DataFactory.GetCephDataByImageInfo3Async(Program.GetOcean(), patient_image.ImageInfo, analysis_selected.Name, LoadCephDataCallback);
            }
        }

        /// <summary>
        /// On a null or empty result nothing further loads and the busy indicator is stopped.
        /// </summary>
        private void ImageLoadedCallback(IOceanAsyncResult<byte[]> result)
        {            
            if (result != null && result.Result != null && result.Result.Length > 0)
            {
                // The bytes are published before the ceph request, so the image binding updates
                // while the tracing is still loading.
                ImageSource = result.Result;

                //load the ceph data asyncronously
                DataFactory.GetCephDataByImageInfo3Async(Program.GetOcean(), patient_image.ImageInfo, analysis_selected.Name, LoadCephDataCallback);
            }
            else
            {
                IsContentBusy = false;
            }
        }

        /// <summary>
        /// Second step of the load chain: it takes size, tracing SVG and labels from the ceph data,
        /// then starts the third step, the measurement rows; a null result only ends the busy state
        /// and leaves the table as it was.
        /// </summary>
        private void LoadCephDataCallback(IOceanAsyncResult<CephData> result)
        {
            try
            {                
                if (result != null && result.Result != null)
                {
                    var ceph_data = result.Result;

                    ImageWidth = ceph_data.ImageWidth;
                    ImageHeight = ceph_data.ImageHeight;
                    
                    // Label space is the image size times the scale; an 800-wide image at scale
                    // 1.5 gives 1200.
                    MeasImageWidth = ImageWidth * tracing_scale;
                    MeasImageHeight = ImageHeight * tracing_scale;

                    SvgImageSource = ceph_data.SvgData;

                    measurements = ceph_data.Measurements;

                    BuildMeasurementsSvg();

                    // Frame sizes depend on the image size only, so later analysis changes keep
                    // the frames from the first load.
                    if (!frame_built)
                    {
                        CalculateFrameDimensions();
                        OnUpdateImages();
                    }

                    //load the ceph measurements
                    DataFactory.GetImageCephMeasurementsAsync(Program.GetOcean(), patient_image.ImageInfo, analysis_selected.Name, LoadImageCephMeasurementsCallback);
                }
                else
                {
                    IsContentBusy = false;
                }
            }
            catch (Exception ex)
            {
                // An exception here skips the measurement request, so the rows callback never runs
                // for this load.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Turns the flat row list into cell items: header rows only set the current group name,
        /// and other rows become items tagged with it, so rows before the first header get an empty
        /// group name.
        /// </summary>
        private void LoadImageCephMeasurementsCallback(IOceanAsyncResult<List<CephMeasurementItem>> result)
        {            
            try
            {
                if (result != null && result.Result != null)
                {
                    // Reset on each load, so a flat result after a grouped one shows as a flat
                    // table.
                    MeasurementsGrouped = false;

                    string current_group_header = string.Empty;
                    List<CephMeasurementCellItem> measurement_items = new List<CephMeasurementCellItem>();

                    foreach (var measurement in result.Result)
                    {
                        if (measurement.IsGroupHeader)
                        {
                            current_group_header = measurement.Text;

                            // A header of only whitespace does not switch grouping on, though it
                            // still becomes the group key for the rows after it.
                            if (!string.IsNullOrEmpty(measurement.Text) && !string.IsNullOrEmpty(measurement.Text.Trim()))
                            { 
                                MeasurementsGrouped = true;                            
                            }
                        }
                        else
                        {
                            CephMeasurementCellItem item = new CephMeasurementCellItem();
                            item.Title = measurement.Text;
                            item.Norm = measurement.Norm;
                            item.StdDev = measurement.StdDev;
                            item.GroupHeader = current_group_header;

                            // A value of exactly zero is treated like no value, so it shows as a
                            // blank cell and gets no DevNorm.
                            if (measurement.Measurement == null || measurement.Measurement.MeasurementValue == 0)
                            {
                                item.Value = string.Empty;
                            }
                            else
                            {
                                // Rounded to two decimals; 81.456 shows as "81.46".
                                item.Value = Math.Round(measurement.Measurement.MeasurementValue, 2).ToString();

                                if (measurement.Entries != null && measurement.Entries.Count > 0)
                                {
                                    int star_count = 0;
                                    // DevNorm comes from the first entry only.
                                    if (measurement.Entries[0] != null && !string.IsNullOrEmpty(measurement.Entries[0].DevNorm))
                                    {
                                        var charray = measurement.Entries[0].DevNorm;
                                        for (int i = 0; i < charray.Length; i++)
                                        {
                                            if (charray[i] == '*')
                                            {
                                                star_count++;
                                            }
                                        }
                                        // Removes (star_count - 6) characters from the end, which
                                        // caps the stars at six when they trail the text;
                                        // "--********" has 8 stars, so 2 characters are cut,
                                        // giving "--******".
                                        if (star_count > 6)
                                        {
                                            item.DevNorm = measurement.Entries[0].DevNorm.Substring(0, measurement.Entries[0].DevNorm.Length - (star_count - 6));
                                        }
                                        else
                                        {
                                            item.DevNorm = measurement.Entries[0].DevNorm;
                                        }                                        
                                    }
                                }
                            }

                            // With no color on the measurement, TextColor keeps the item's
                            // default.
                            if (measurement.Measurement != null && measurement.Measurement.Color != null)
                            {
                                item.TextColor = Color.FromRgba(measurement.Measurement.Color.R, measurement.Measurement.Color.G, measurement.Measurement.Color.B, measurement.Measurement.Color.A);
                            }

                            measurement_items.Add(item);
                        }
                    }

                    //group the cephalometric measurements by the group header text
                    var measurements_grouped = from measurement in measurement_items
                                               group measurement by measurement.GroupHeader into measurementGroup
                                               select new Grouping<string, CephMeasurementCellItem>(measurementGroup.Key, measurementGroup);

                    //update the measurement table source on the main thread
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Both sources are cleared so that only one of them holds rows for the
                        // view to show.
                        TableSource.Clear();
                        TableGroupSource.Clear();

                        if (MeasurementsGrouped)
                        {
                            // The LINQ query is deferred, so the grouping runs here on the main
                            // thread; groups come in the order their header first appears.
                            TableGroupSource.AddRange(measurements_grouped);
                        }
                        else
                        {
                            TableSource.AddRange(measurement_items);
                        }
                    });
                }

                // Runs whether or not the result was null, and may run before the queued table
                // update does.
                IsContentBusy = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Rescales the labels to a new tracing scale from the already loaded list, without
        /// fetching; before the ceph data arrives the size is 0 and the SVG is an empty root.
        /// </summary>
        public void UpdateMeasurements(double scale)
        {
            tracing_scale = scale;

            MeasImageWidth = ImageWidth * tracing_scale;
            MeasImageHeight = ImageHeight * tracing_scale;

            BuildMeasurementsSvg();
        }

        /// <summary>
        /// Labels are placed in list order. A label anchored to an earlier one reads that label's
        /// positions from this pass, and one anchored to a later label reads values left by the
        /// previous build.
        /// </summary>
        private void BuildMeasurementsSvg()
        {
            // Size is truncated to whole pixels, and the viewBox equals the size, so one SVG unit
            // is one pixel of the scaled image.
            string measurements_header = string.Format("<?xml version = \"1.0\" encoding = \"utf-8\"?><svg version = \"1.1\" xmlns = \"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\" viewBox = \"0 0 {0} {1}\" xml:space = \"preserve\">", (int)MeasImageWidth, (int)MeasImageHeight);
            string measurements_body = string.Empty;

            if(measurements != null && measurements.Count > 0)
            {                
                for (int i = 0; i < measurements.Count; i++)
                {
                    // The base position is the stored position times the scale; (100, 40) at 1.5
                    // gives (150, 60).
                    measurements[i].RenderPos.X = measurements[i].MisarioPos.X * (decimal)tracing_scale;
                    measurements[i].RenderPos.Y = measurements[i].MisarioPos.Y * (decimal)tracing_scale;

                    // An ID of 0 means the label has no anchor; otherwise the position is replaced
                    // by the matching label's next-line spot, or by its RenderPos when neither
                    // next-line coordinate is above zero.
                    if (measurements[i].RelativePositionID != 0)
                    {
                        for (int j = 0; j < measurements.Count; j++)
                        {
                            if (measurements[i].RelativePositionID == measurements[j].ID)
                            {
                                if (measurements[j].NextDownPos.X > 0 || measurements[j].NextDownPos.Y > 0)
                                {
                                    measurements[i].RenderPos.X = measurements[j].NextDownPos.X;
                                    measurements[i].RenderPos.Y = measurements[j].NextDownPos.Y;
                                }
                                else
                                {
                                    measurements[i].RenderPos.X = measurements[j].RenderPos.X;
                                    measurements[i].RenderPos.Y = measurements[j].RenderPos.Y;
                                }
                            }
                        }
                    }

                    //get the bounds for this text so we can align it
                    Position text_pos;
                    // Width and height are estimated from character count and scale, not measured
                    // from a font.
                    Position text_bounds = GetTextBounds(measurements[i].Text);

                    text_pos = new Position()
                    {
                        X = measurements[i].RenderPos.X,
                        Y = measurements[i].RenderPos.Y,
                    };

                    decimal height = text_bounds.Y;
                    decimal width = text_bounds.X;

                    //vertical align
                    if (measurements[i].VerticalAlign == MeasurementAlignment.Center)
                    {
                        // SVG text y is the baseline, so Center raises the text by half its height
                        // and Top by its full height; at scale 1 a centered label at y 60 moves to
                        // 54, and any other value keeps the baseline at the anchor.
                        text_pos.Y -= (height / 2);
                    }
                    else if (measurements[i].VerticalAlign == MeasurementAlignment.Top)
                    {
                        text_pos.Y -= height;
                    }

                    //horizontal align
                    if (measurements[i].HorizontalAlign == MeasurementAlignment.Right)
                    {
                        // Right shifts the text left by its full estimated width so it ends at the
                        // anchor; "SNA" gets the 42 minimum width, so x 150 becomes 108, while
                        // Center shifts by half.
                        text_pos.X -= width;
                    }
                    else if (measurements[i].HorizontalAlign == MeasurementAlignment.Center)
                    {
                        text_pos.X -= width / 2;
                    }
                    //handle the relative up down situations
                    if (measurements[i].NextLineDown)
                    {
                        // Computed from the unaligned position before RenderPos is overwritten
                        // below, so a label anchored here starts one text height lower at the same
                        // x.
                        measurements[i].NextDownPos.X = measurements[i].RenderPos.X;
                        measurements[i].NextDownPos.Y = measurements[i].RenderPos.Y + height;
                    }
                    else
                    {
                        measurements[i].NextDownPos = measurements[i].RenderPos;
                    }

                    measurements[i].RenderPos.X = text_pos.X;
                    measurements[i].RenderPos.Y = text_pos.Y;

                    decimal svg_x = measurements[i].RenderPos.X;
                    decimal svg_y = measurements[i].RenderPos.Y;

                    // Black is replaced with a fixed substitute fill; any other color is used as
                    // is.
                    string font_fill = measurements[i].Color.GetHex() == "#000000" ? "#8000FF" : measurements[i].Color.GetHex();
                    // Font size scales with the tracing, so scale 1.5 gives 15.
                    double fontsize = 10 * tracing_scale;
                    
                    string curr_meas = "<text x=\"" + svg_x.ToString() + "\" " + "y=\"" + svg_y.ToString() + "\" " + "font-family=\"Arial\" " + "font-size=\"" + fontsize.ToString() + "\" " + "fill=\"" + font_fill + "\">" + measurements[i].Text + "</text>";
                    measurements_body += curr_meas;
                }                
            }
            // An SVG root is produced even with no labels, so the overlay binding always gets a
            // document sized to the scaled image.
            SvgMeasurementsSource = measurements_header + measurements_body + "</svg>";
        }

        /// <summary>
        /// Returns an estimated width in X and height in Y: width is (length - 1) x 12 x scale + 10
        /// with a floor of 42, and height is 12 x scale. At scale 1, five characters give 58, while
        /// two characters (22) or an empty string (-2) are raised to 42.
        /// </summary>
        private Position GetTextBounds(string text)
        {
            Position size = new Position();

            size.X = (decimal)(text.Length - 1) * (decimal)(12 * tracing_scale) + 10;

            if (size.X < 42)
            {
                size.X = 42;
            }
            size.Y = (decimal)(12 * tracing_scale);

            return size;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Finds the room on each orientation's page by swapping the page sides where needed, then
        /// fits the image in it. Portrait limits width only, and landscape limits height, with 110
        /// reserved instead of 20. On a 400 x 800 page, a 1000 x 1250 image gets portrait 380 x 475
        /// and landscape 232 x 290.
        /// </summary>
        private void CalculateFrameDimensions()
        {
            frame_built = true;

            double image_aspect = ImageWidth / ImageHeight;

            double portrait_max_width = 0;
            double portrait_max_height = 0;
            double landscape_max_width = 0;
            double landscape_max_height = 0;

            // determine bounding area condition and calculate the max available screen dimensions
            if (App.PageWidth < App.PageHeight)
            {
                //portrait mode
                portrait_max_width = (App.PageWidth - 20);                
                portrait_max_height = (App.PageHeight - 20);

                landscape_max_width = (App.PageHeight - 20);
                landscape_max_height = (App.PageWidth - 110);
            }
            else
            {                
                portrait_max_width = (App.PageHeight - 20);
                portrait_max_height = (App.PageWidth - 20);

                landscape_max_width = (App.PageWidth - 20);
                landscape_max_height = (App.PageHeight - 110);
            }
                        
            //determine the portrait / landscape frame dimensions
            if (ImageWidth <= portrait_max_width)
            {                
                PortraitFrameWidth = ImageWidth;
                PortraitFrameHeight = ImageHeight;
            }
            else
            {                
                PortraitFrameWidth = portrait_max_width;
                PortraitFrameHeight = portrait_max_width * (1 / image_aspect);
            }
            
            if (ImageWidth <= landscape_max_width)
            {
                if (ImageHeight <= landscape_max_height)
                {
                    LandscapeFrameWidth = ImageWidth;
                    LandscapeFrameHeight = ImageHeight;
                }
                else
                {
                    LandscapeFrameWidth = landscape_max_height * image_aspect;
                    LandscapeFrameHeight = landscape_max_height;
                }
            }
            else
            {
                LandscapeFrameWidth = landscape_max_height * image_aspect;
                LandscapeFrameHeight = landscape_max_height;               
            }
        }

        /// <summary>
        /// Reruns the chain from the ceph data step with the cached image bytes; the frames stay as
        /// first computed, and the table refills when the rows arrive.
        /// </summary>
        public void AnalysisSelected(IAvailableAnalysis selected)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_tracing;

            analysis_selected = selected;

            AnalysisTitle = analysis_selected.Name;

            DataFactory.GetCephDataByImageInfo3Async(Program.GetOcean(), patient_image.ImageInfo, analysis_selected.Name, LoadCephDataCallback);
        }

        #endregion Methods

        #region Properties
        
        /// <summary>
        /// Hides a base member with the same name; bindings read this value, which the ceph data
        /// sets, and like the other setters it raises a change only when the value differs.
        /// </summary>
        public new double ImageWidth
        {
            get
            {
                return image_width;
            }
            protected set
            {
                if(image_width != value)
                {
                    image_width = value;
                    OnPropertyChanged("ImageWidth");
                }
            }
        }

        public new double ImageHeight
        {
            get
            {
                return image_height;
            }
            protected set
            {
                if (image_height != value)
                {
                    image_height = value;
                    OnPropertyChanged("ImageHeight");
                }
            }
        }

        public double MeasImageWidth
        {
            get
            {
                return meas_image_width;
            }
            protected set
            {
                if (meas_image_width != value)
                {
                    meas_image_width = value;
                    OnPropertyChanged("MeasImageWidth");
                }
            }
        }

        public double MeasImageHeight
        {
            get
            {
                return meas_image_height;
            }
            protected set
            {
                if (meas_image_height != value)
                {
                    meas_image_height = value;
                    OnPropertyChanged("MeasImageHeight");
                }
            }
        }

        public string SvgImageSource
        {
            get
            {
                return svg_image_source;
            }
            protected set
            {
                if (svg_image_source != value)
                {
                    svg_image_source = value;
                    OnPropertyChanged("SvgImageSource");
                }
            }
        }

        public string SvgMeasurementsSource
        {
            get
            {
                return svg_measurements_source;
            }
            protected set
            {
                if (svg_measurements_source != value)
                {
                    svg_measurements_source = value;
                    OnPropertyChanged("SvgMeasurementsSource");
                }
            }
        }

        /// <summary>
        /// Arrays are compared by reference, so a new array with the same content still raises a
        /// change.
        /// </summary>
        public byte[] ImageSource
        {
            get
            {
                return image_source;
            }
            protected set
            {
                if(image_source != value)
                {
                    image_source = value;
                    OnPropertyChanged("ImageSource");
                }
            }
        }
        
        public string AnalysisTitle
        {
            get
            {
                return analysis_title;
            }
            protected set
            {
                if(analysis_title != value)
                {
                    analysis_title = value;
                    OnPropertyChanged("AnalysisTitle");
                }
            }
        }

        public List<IAvailableAnalysis> AnalysesSource
        {
            get
            {
                return analyses_source;
            }
            protected set
            {
                if (analyses_source != value)
                {
                    analyses_source = value;
                    OnPropertyChanged("AnalysesSource");
                }
            }
        }

        /// <summary>
        /// Created once in the constructor; the callbacks Clear and AddRange it instead of
        /// replacing it, so bindings keep the same collection.
        /// </summary>
        public ObservableRangeCollection<Grouping<string, CephMeasurementCellItem>> TableGroupSource
        {
            get
            {
                return measurement_table_group_source;
            }
            protected set
            {
                if(measurement_table_group_source != value)
                {
                    measurement_table_group_source = value;
                    OnPropertyChanged("TableGroupSource");
                }
            }
        }

        public ObservableRangeCollection<CephMeasurementCellItem> TableSource
        {
            get
            {
                return measurement_table_source;
            }
            protected set
            {
                if (measurement_table_source != value)
                {
                    measurement_table_source = value;
                    OnPropertyChanged("TableSource");
                }
            }
        }

        public bool MeasurementsGrouped
        {
            get
            {
                return group_measurements;
            }
            protected set
            {
                if(group_measurements != value)
                {
                    group_measurements = value;
                    OnPropertyChanged("MeasurementsGrouped");
                }
            }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// Invokes the UpdateImages event from the ViewModel
        /// </summary>
        private void OnUpdateImages()
        {
            // Raised on the first ceph data load, after the frame sizes are set, so handlers can
            // size the image views from them.
            if (UpdateImages != null)
                UpdateImages(this, EventArgs.Empty);
        }
        #endregion Event Handlers

    }

}
