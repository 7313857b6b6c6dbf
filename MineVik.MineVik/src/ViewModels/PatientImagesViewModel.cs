/*
 * Drives a patient image screen by loading image layouts, then the patient's timepoints, then the
 * image list of one selected timepoint, and then square thumbnails for that list. Each request is
 * started from the callback of the one before, so ImageLayoutItemsSource is filled before later
 * code compares selected_imagelayout with its first entry, the added "all images" entry.
 * selected_timepoint and selected_imagelayout are the shared state: the commands, the
 * Next/Previous paging methods and the reload methods change them and then call SelectedTimepoint
 * or a thumbnail loader to redraw. When the PatientImageCapture feature is on, thumbnails of
 * images captured on the device are read from the cache and merged into the timepoint's list.
 * Results reach the view through change-notifying visibility and list properties and through the
 * ImageLoaded and ChangeImageLayout events.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.DataModel;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Images;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Guid.Parse is called on patient_id when cache keys are built, so any patient id that reaches
    /// those paths must be a Guid string.
    /// </summary>
    public class PatientImagesViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the visibility properties below; their setters raise a change
        /// notification only when the value actually changes.
        /// </summary>
        private bool tp_dropd_vis, layout_dropd_vis, prompt_capture_vis, all_images_grid_vis, image_layout_vis;
        private string patient_id, patient_other_id;
        /// <summary>
        /// Id of the timepoint to pick again after a reload; it is set before the lookup and put
        /// back to Guid.Empty once the lookup is done.
        /// </summary>
        private Guid reload_timepoint_id;

        public ICommand TimepointOptionSelectedCommand { get; protected set; }

        public ICommand ImageLayoutSelectedCommand { get; protected set; }

        public ICommand ImageSelectedCommand { get; protected set; }
        
        /// <summary>
        /// Content is either a Tuple of the tapped image and the whole image list (from
        /// ImageSelectedCommand) or the byte array passed to GetImageLoadedCallBack, so a handler
        /// has to check its type.
        /// </summary>
        public event EventHandler<ContentEventArgs> ImageLoaded;
        /// <summary>
        /// Content is always a Tuple of the selected timepoint and the selected layout, which the
        /// view uses to draw that layout.
        /// </summary>
        public event EventHandler<ContentEventArgs> ChangeImageLayout;

        private List<ITimepoint> timepoint_items_source;
        private ITimepoint selected_timepoint;
        private string timepoint_text;

        private List<ImageLayout> imagelayout_items_source;
        private IImageLayout selected_imagelayout;
        private string imagelayout_text;

        private string prompt_capture_message;
        /// <summary>
        /// Stays null until the first image list is published, which is why the layout paging
        /// methods test it for null.
        /// </summary>
        private List<IPatientTimepointImage> images_items_source;

        /// <summary>
        /// Used as both the width and the height of every thumbnail request, so thumbnails are
        /// square.
        /// </summary>
        private int _ThumbnailWidth;

        /// <summary>
        /// Only starts the layout request. The command handlers dereference selected_timepoint and
        /// ImageLayoutItemsSource, so they depend on the callback chain having set both first.
        /// </summary>
        public PatientImagesViewModel(string p_id, string p_other_id)
        {
            patient_id = p_id;
            patient_other_id = p_other_id;

            // The all-images grid is shown at first because the "all images" entry becomes the
            // selected layout once the layouts arrive.
            AllImagesGridVisible = true;
            ImageLayoutVisible = false;

            //the image thumbnails width is based on the current screen width/height, portrait or landscape
            if (App.PageWidth < App.PageHeight)
            {
                // Both branches take 27 percent of the shorter screen side. For example, 800 by
                // 1280 in portrait gives (int)(800 * 0.27) = 216 pixels, and the same screen in
                // landscape also gives 216.
                _ThumbnailWidth = (int)(App.PageWidth * 0.27);
            }
            else
            {
                _ThumbnailWidth = (int)(App.PageHeight * 0.27);
            }
            
            // The busy indicator stays on until the last callback in the chain clears it:
            // GetTimepointsCallBack, GetTimepointImagesCallBack or GetImageThumbnails.
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // The first link of the load chain; GetImageLayoutsCallBack goes on to request the
            // timepoints.
            DataFactory.GetImageLayoutsAsync(Program.GetOcean(), new OceanAsyncCallback<List<ImageLayout>>(GetImageLayoutsCallBack));

            //2014-04-04
            ImageLayoutSelectedCommand = new Command<IImageLayout>(parameter =>
            {
                // The layout name is shown even when no real timepoint is selected, but the view
                // only switches when the timepoint has an ID.
                selected_imagelayout = parameter;
                ImageLayoutSelection = selected_imagelayout.Name;
                // An empty ID marks the "none" placeholder timepoint that GetTimepointsCallBack
                // adds. For it only the selection text changes.
                if (selected_timepoint.ID != "")
                { 
                    // This is a reference comparison with entry 0, which is always the "all
                    // images" entry inserted in GetImageLayoutsCallBack.
                    if (parameter == ImageLayoutItemsSource[0])
                    {
                        AllImagesGridVisible = true;
                        ImageLayoutVisible = false;
                    }
                    else
                    {
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = true;

                        // The view gets both the timepoint, with its Images list, and the layout
                        // template, and draws them when it handles ChangeImageLayout.
                        var images_to_draw = new Tuple<ITimepoint, IImageLayout>(selected_timepoint, selected_imagelayout);
                        OnChangeImageLayout(images_to_draw);
                    }
                }
            });

            //2014-04-04
            TimepointOptionSelectedCommand = new Command<ITimepoint>(parameter =>
            {
                //2014-04-08
                if (parameter.Description!="<"+Strings.default_option_none+">")
                    TimepointSelection = parameter.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + parameter.Description;
                
                // The selection text was left unchanged for the "none" placeholder, whose date is
                // the default DateTime. SelectedTimepoint then either fetches images or shows the
                // ones already loaded.
                selected_timepoint = parameter;
                SelectedTimepoint();
            });

            //2014-05-06
            ImageSelectedCommand = new Command<PatientTimepointImage>(parameter =>
            {
                //not allow if no image was uploaded yet
                var patienttimepoint_image = ImagesItemsSource.FirstOrDefault(x => x.ImageInfo.TimepointCode.Equals(parameter.ImageInfo.TimepointCode) && x.ImageInfo.ImageType.Equals(parameter.ImageInfo.ImageType));
                // The tapped item is matched by timepoint code and image type rather than by
                // reference. Only an entry with a file name is opened; an entry without one, such
                // as a thumbnail built from a captured image, is ignored.
                if (patienttimepoint_image!=null && !string.IsNullOrEmpty(patienttimepoint_image.ImageInfo.FileName))
                {
                    // The busy flag is set and cleared around a synchronous event raise, so it
                    // stays on only while the ImageLoaded handlers run.
                    IsContentBusy = true;
                    ContentIndicatorMessage = Strings.ai_loading;

                    //viewmodel/view will handle the "loading" of image from reactive
                    OnImageLoaded(new Tuple<IPatientTimepointImage, List<IPatientTimepointImage>>(parameter, ImagesItemsSource));

                    IsContentBusy = false;
                } 
            });
        }

        /// <summary>
        /// Passes the loaded bytes to ImageLoaded when a result object exists, and clears the busy
        /// flag in either case.
        /// </summary>
        private void GetImageLoadedCallBack(IOceanAsyncResult<byte[]> ar)
        {
            if (ar != null)
            {
                OnImageLoaded(ar.Result);
            }
            IsContentBusy = false;
        }

        /// <summary>
        /// Builds the layout dropdown and then starts the timepoint request, which is the second
        /// link of the load chain.
        /// </summary>
        private void GetImageLayoutsCallBack(IOceanAsyncResult<List<ImageLayout>> ar)
        {
            if (ar != null)
            {
                // Layouts with a null or empty LayoutImages list are dropped, and a null Result is
                // treated as an empty list. For example, three layouts where one has no images
                // leave two, and three entries after the insert below.
                ImageLayoutItemsSource = (ar.Result ?? new List<ImageLayout>()).Where(x=>x.LayoutImages!=null && x.LayoutImages.Count>0).ToList();
                //always insert 'ALL' in ImageLayout's DropDown 
                ImageLayoutItemsSource.Insert(0, new ImageLayout() { Name = "<" + Strings.btn_all_images + ">" });                    
                // Selecting entry 0 means the all-images grid is the default view whenever the
                // layouts are loaded.
                selected_imagelayout = ImageLayoutItemsSource[0];
                ImageLayoutSelection = selected_imagelayout.Name;
            }

            // Timepoints are requested only after the layouts arrive, because later steps compare
            // against ImageLayoutItemsSource[0]. This request is also made when the layout Result
            // is null, in which case ImageLayoutItemsSource holds only the "all images" entry.
            DataFactory.GetPatientTimePointsAsync(Program.GetOcean(), patient_id, new OceanAsyncCallback<List<ITimepoint>>(GetTimepointsCallBack));
        }

        /// <summary>
        /// Fills the timepoint list and picks the first timepoint. The capture and non-capture
        /// modes handle an empty list differently.
        /// </summary>
        private void GetTimepointsCallBack(IOceanAsyncResult<List<ITimepoint>> ar)
        {   
            if (ar.Result != null)
            {
                // The service list is used directly, so a placeholder added below becomes part of
                // it.
                TimepointItemsSource = ar.Result;                

                // In capture mode an empty list hides the dropdowns and shows a message. With
                // timepoints present, images are always fetched with
                // GetImageInfo3ByTimepointAsync.
                if (Program.FeatureSupported(enumAppFeature.PatientImageCapture))
                {
                    //2014-07-02, if have no timepoints, then should show empty grid
                    if (TimepointItemsSource.Count == 0)
                    {
                        // Everything is hidden so that only the capture prompt with the
                        // no-timepoints message stays on screen.
                        TpDropDownVis = false;
                        LayoutDropDownVis = false;
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = false;

                        PromptCaptureMessage = Strings.msg_no_timepoints_exist;
                        PromptCaptureVis = true;

                        IsContentBusy = false;
                    }
                    else
                    {
                        //2014-07-09, always choose the most recent timepoint (since the list should be sorted), to display
                        selected_timepoint = TimepointItemsSource[0];

                        //2014-08-28, modified the way we display timepoint - now it shows in format "short date - description"
                        var dt = selected_timepoint.DateTime;
                        TimepointSelection = dt.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + selected_timepoint.Description;

                        // GetTimepointImagesCallBack stores the result on selected_timepoint, so
                        // selected_timepoint has to stay the same until that callback runs.
                        DataFactory.GetImageInfo3ByTimepointAsync(Program.GetOcean(), selected_timepoint.ID, new OceanAsyncCallback<List<IPatientTimepointImage>>(GetTimepointImagesCallBack));
                    }
                }
                else
                {
                    // Outside capture mode an empty list gets one "none" placeholder, so the
                    // dropdown always has an entry to show.
                    if (TimepointItemsSource.Count == 0)
                    {
                        //For any patient without timepoints there's nothing to display.
                        var t = new Timepoint();
                        // The empty ID is what later steps check to skip every image request for
                        // this entry.
                        t.ID = string.Empty;
                        t.Code = 0;

                        t.Description = "<" + Strings.default_option_none + ">";
                        t.DateTime = default(DateTime);
                        t.DateTimeFormatted = string.Empty;

                        // Added to the same list that TimepointItemsSource holds, so it appears in
                        // the dropdown and in paging.
                        TimepointItemsSource.Add(t);
                        TimepointSelection = t.Description;
                    }
                    else
                    {
                        var dt = TimepointItemsSource[0].DateTime;
                        TimepointSelection = dt.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + TimepointItemsSource[0].Description;
                    }

                    // Entry 0 is chosen in both cases, so it is either the first service timepoint
                    // or the placeholder.
                    selected_timepoint = TimepointItemsSource[0];

                    // The placeholder has nothing to load, so the busy indicator is simply
                    // cleared.
                    if (!string.IsNullOrEmpty(selected_timepoint.ID))
                    {
                        // The info3 request is used only when both the CephTracing and DIBase
                        // features are on. Otherwise the request also takes the patient id and the
                        // timepoint object.
                        if (Program.FeatureSupported(enumAppFeature.CephTracing) && Program.FeatureSupported(enumAppFeature.DIBase))
                        {
                            DataFactory.GetImageInfo3ByTimepointAsync(Program.GetOcean(), selected_timepoint.ID, new OceanAsyncCallback<List<IPatientTimepointImage>>(GetTimepointImagesCallBack));
                        }
                        else
                        {
                            DataFactory.GetTimePointImagesAsync(Program.GetOcean(), patient_id, selected_timepoint, new OceanAsyncCallback<List<IPatientTimepointImage>>(GetTimepointImagesCallBack));
                        }
                    }
                    else
                    {
                        IsContentBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the fetched image list on the selected timepoint and then either starts the
        /// thumbnail loading or shows the capture prompt.
        /// </summary>
        private void GetTimepointImagesCallBack(IOceanAsyncResult<List<IPatientTimepointImage>> ar)
        {
            if (ar != null)
            { 
                // A null Result is stored as is. The capture branch then shows the capture prompt,
                // and GetImageThumbnails enumerates it.
                selected_timepoint.Images = ar.Result;
                // In capture mode an empty or null list shows the capture prompt instead of a
                // grid.
                if (Program.FeatureSupported(enumAppFeature.PatientImageCapture))
                {
                    // The null check guards the Count test, because a null Result is stored as is
                    // just above.
                    if (selected_timepoint.Images != null && selected_timepoint.Images.Count > 0)
                    {
                        TpDropDownVis = true;
                        LayoutDropDownVis = true;

                        PromptCaptureVis = false;
                        // The thumbnail calls in GetImageThumbnails are synchronous, so they are
                        // handed to ThreadPool. That method clears the busy flag in its finally
                        // block.
                        ThreadPool.QueueUserWorkItem(() => GetImageThumbnails());
                    }
                    else
                    {
                        // The timepoint dropdown stays visible so the user can move to another
                        // timepoint, while the layout dropdown and both image views are hidden.
                        TpDropDownVis = true;
                        LayoutDropDownVis = false;
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = false;

                        //show overlay prompting to capture images
                        PromptCaptureMessage = Strings.msg_timepoints_has_no_images;
                        PromptCaptureVis = true;

                        IsContentBusy = false;
                    }
                }
                else
                {
                    // Outside capture mode the thumbnail loading always runs, even for an empty or
                    // null list.
                    TpDropDownVis = true;
                    LayoutDropDownVis = true;
                    ThreadPool.QueueUserWorkItem(() => GetImageThumbnails());
                }   
            }
        }

        //2014-04-04
        private void SelectedTimepoint()
        {
            //only for capture timepoints (new ones which not yet exists in DB), do we NOT call the service for its images
            if (!string.IsNullOrEmpty(selected_timepoint.ID) && selected_timepoint.Images == null)
            {
                // This is the fetch path for a real timepoint whose images were never loaded. Here
                // only the CephTracing feature decides which request is made, and the callback
                // continues to the thumbnails.
                IsContentBusy = true;
                if (Program.FeatureSupported(enumAppFeature.CephTracing))
                {
                    DataFactory.GetImageInfo3ByTimepointAsync(Program.GetOcean(), selected_timepoint.ID, new OceanAsyncCallback<List<IPatientTimepointImage>>(GetTimepointImagesCallBack));
                }
                else
                {
                    DataFactory.GetTimePointImagesAsync(Program.GetOcean(), patient_id, selected_timepoint, new OceanAsyncCallback<List<IPatientTimepointImage>>(GetTimepointImagesCallBack));
                }
            }
            else if (selected_timepoint.Images != null)
            {
                // This path runs when the images are already loaded and only need to be shown. The
                // service is not called again.
                ImagesItemsSource = selected_timepoint.Images;

                if (Program.FeatureSupported(enumAppFeature.PatientImageCapture))
                {
                    // An empty loaded list in capture mode shows the prompt, but
                    // PromptCaptureMessage is not changed here and keeps its last text.
                    if (selected_timepoint.Images.Count.Equals(0))
                    {
                        //show overlay prompting to capture images
                        PromptCaptureVis = true;
                        LayoutDropDownVis = false;
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = false;
                    }
                    else
                    {
                        PromptCaptureVis = false;
                        LayoutDropDownVis = true;
                        // Entry 0 is the "all images" entry, so the grid is shown; any other
                        // layout is drawn by the view through ChangeImageLayout.
                        if (selected_imagelayout == ImageLayoutItemsSource[0])
                        {
                            AllImagesGridVisible = true;
                            ImageLayoutVisible = false;

                        }
                        else
                        {
                            AllImagesGridVisible = false;
                            ImageLayoutVisible = true;

                            //imagelayout_items_source constains the imagelayouts available and their templates
                            var images_to_draw = new Tuple<ITimepoint, IImageLayout>(selected_timepoint, selected_imagelayout);
                            OnChangeImageLayout(images_to_draw);
                        }
                    }
                }
                else
                {
                    // Outside capture mode an empty list is not treated on its own; the chosen
                    // layout is shown in any case.
                    if (selected_imagelayout == ImageLayoutItemsSource[0])
                    {
                        AllImagesGridVisible = true;
                        ImageLayoutVisible = false;

                    }
                    else
                    {
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = true;

                        //imagelayout_items_source constains the imagelayouts available and their templates
                        var images_to_draw = new Tuple<ITimepoint, IImageLayout>(selected_timepoint, selected_imagelayout);
                        OnChangeImageLayout(images_to_draw);
                    }
                }
            }           
        }

        /// <summary>
        /// Moves to the next timepoint and wraps around. With three entries, index 2 goes to 0. If
        /// the current entry is not in the list, IndexOf returns -1, which is below Count - 1, so
        /// index 0 is chosen.
        /// </summary>
        public void NextTimepoint()
        {
            if (TimepointItemsSource.Count > 0)
            {
                //get the index of the currently selected timepoint
                int idx_cselected = TimepointItemsSource.IndexOf(selected_timepoint);

                if (idx_cselected < TimepointItemsSource.Count() - 1)
                {
                    selected_timepoint = TimepointItemsSource[idx_cselected + 1];
                }
                else
                {
                    selected_timepoint = TimepointItemsSource[0];
                }
                // The selection text is rebuilt here because paging does not go through
                // TimepointOptionSelectedCommand.
                TimepointSelection = selected_timepoint.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + selected_timepoint.Description;
                SelectedTimepoint();
            }
        }

        /// <summary>
        /// Moves to the previous timepoint and wraps around. Index 0 goes to the last entry, and so
        /// does -1 when the current entry is not found.
        /// </summary>
        public void PreviousTimepoint()
        {
            if (TimepointItemsSource.Count > 0)
            {
                //get the index of the currently selected timepoint
                int idx_cselected = TimepointItemsSource.IndexOf(selected_timepoint);

                if (idx_cselected >= 1)
                {
                    selected_timepoint = TimepointItemsSource[idx_cselected - 1];
                }
                else
                {
                    selected_timepoint = TimepointItemsSource[TimepointItemsSource.Count() - 1]; //the last timepoint
                }
                TimepointSelection = selected_timepoint.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + selected_timepoint.Description;
                SelectedTimepoint();
            }
        }

        /// <summary>
        /// Steps to the next layout and wraps back to the "all images" entry at index 0.
        /// </summary>
        public void NextImageLayout()
        {
            // Layout paging is ignored until the timepoint and image lists are non-empty.
            // ImagesItemsSource is still null before the first load, so it is checked for null first.
            if (TimepointItemsSource != null && TimepointItemsSource.Count > 0 && ImagesItemsSource != null && ImagesItemsSource.Count > 0)
            {
                //get the index of the currently selected image layout
                int idx_cselected = ImageLayoutItemsSource.IndexOf((ImageLayout)selected_imagelayout);

                // With three layouts, index 0 or 1 moves forward and shows the layout view, while
                // index 2 wraps to 0 and shows the grid.
                if (idx_cselected < ImageLayoutItemsSource.Count() - 1)
                {
                    selected_imagelayout = ImageLayoutItemsSource[idx_cselected + 1];
                    AllImagesGridVisible = false;
                    ImageLayoutVisible = true;
                }
                else
                {
                    selected_imagelayout = ImageLayoutItemsSource[0];
                    AllImagesGridVisible = true;
                    ImageLayoutVisible = false;
                }
                ImageLayoutSelection = selected_imagelayout.Name;
                // Runs the display logic again for the current timepoint, which sets the views
                // and, for a layout other than entry 0, raises ChangeImageLayout.
                SelectedTimepoint();
            }
        }

        /// <summary>
        /// Mirrors NextImageLayout; stepping back from index 0 lands on the last layout.
        /// </summary>
        public void PreviousImageLayout()
        {
            if (TimepointItemsSource != null && TimepointItemsSource.Count > 0 && ImagesItemsSource != null && ImagesItemsSource.Count > 0)
            {
                //get the index of the currently selected image layout
                int idx_cselected = ImageLayoutItemsSource.IndexOf((ImageLayout)selected_imagelayout);

                if (idx_cselected >= 1)
                {
                    selected_imagelayout = ImageLayoutItemsSource[idx_cselected - 1];
                }
                else
                {
                    selected_imagelayout = ImageLayoutItemsSource[ImageLayoutItemsSource.Count() - 1]; //the last layout
                }

                // Visibility follows from the final position, because the wrap can land on entry 0
                // or leave it.
                if (selected_imagelayout == ImageLayoutItemsSource[0])
                {
                    AllImagesGridVisible = true;
                    ImageLayoutVisible = false;

                }
                else
                {
                    AllImagesGridVisible = false;
                    ImageLayoutVisible = true;
                }

                ImageLayoutSelection = selected_imagelayout.Name;
                SelectedTimepoint();
            }
        }

        /// <summary>
        /// Loads thumbnails in two passes: one batch request for the whole list, then a request per
        /// image for any that still has no ThumbImage. In capture mode it merges cached captured
        /// images and finally publishes the list. Callers use only the default grab_from_cache
        /// value.
        /// </summary>
        private void GetImageThumbnails(bool grab_from_cache = true)
        {
            try
            {
                // The thumbnail width is passed for both dimensions and the cache is passed so
                // earlier downloads can be reused.
                DataFactory.GetImages(Program.GetOcean(), patient_id, selected_timepoint.Images, _ThumbnailWidth, _ThumbnailWidth, grab_from_cache, true, Program.GetOceanCache(), null);

                foreach(IPatientTimepointImage image in selected_timepoint.Images)
                {
                    if(image.ThumbImage==null)
                    {
                        // Size is set only for images filled in this pass; images filled by the
                        // batch request keep whatever size they already had.
                        image.ThumbImage = DataFactory.GetImage(Program.GetOcean(), image.ImageInfo, _ThumbnailWidth, _ThumbnailWidth, Program.GetOceanCache());
                        image.Height = _ThumbnailWidth;
                        image.Width = _ThumbnailWidth;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Errors are reported without being thrown on, and the finally block still
                // publishes the list and clears the busy flag so the screen does not stay busy.
                ExceptionHandler.HandleException(ex, true);
            }
            finally
            {
                // The key is the patient Guid followed by the timepoint Guid, each in "B" format
                // with braces, so both IDs must parse as Guids or an exception is thrown inside
                // finally.
                if(Program.FeatureSupported(enumAppFeature.PatientImageCapture))
                {
                    string ikey = Guid.Parse(patient_id).ToString("B") + Guid.Parse(selected_timepoint.ID).ToString("B");
                    var gallery_images = Program.GetOceanCache().GetPatientImageCaptureData<List<PatientImageCaptureImage>>(ikey);
                    if (gallery_images != null && gallery_images.Count > 0)
                    {
                        //Sometimes we request for more images than the server can provide, eg 10 clinical pictures but only 5 exists in DB,
                        //so we replace the thumb_img to display the captured
                        foreach (var pti in gallery_images)
                        {
                            // Captured images are matched to server images by ImageType only; the
                            // first match gets the captured thumbnail.
                            var image = selected_timepoint.Images.FirstOrDefault(x => x.ImageInfo.ImageType.Equals(pti.ImageType));
                            if (image != null)
                            {
                                image.ThumbImage = pti.ThumbImage;
                            }
                            else
                            {
                                //create a dummy ImageInfo
                                IPatientTimepointImage new_image = DataModelFactory.GetPatientTimepointImage();

                                // A captured image with no server counterpart gets a new entry
                                // holding only type, timepoint code and patient other id. No
                                // FileName is assigned here.
                                IImageInfo2 newimg_info = DataModelFactory.GetImageInfo2();
                                newimg_info.ImageType = pti.ImageType;
                                newimg_info.TimepointCode = pti.TimepointCode;
                                newimg_info.PatientOtherID = patient_other_id;

                                new_image.ThumbImage = pti.ThumbImage;
                                new_image.Height = pti.Height;
                                new_image.Width = pti.Width;
                                new_image.ImageInfo = newimg_info;
                                // The entry is added to the timepoint's own list, so it stays
                                // there and later calls to SelectedTimepoint show it without
                                // fetching again.
                                selected_timepoint.Images.Add(new_image);
                            }                       
                        }
                    }
                }

                // The list has to be published before the views are switched, so the grid and the
                // layout view draw the merged list.
                ImagesItemsSource = selected_timepoint.Images;

                //update the +Images grid
                if (selected_imagelayout == ImageLayoutItemsSource[0])
                {
                    // Same rule as in SelectedTimepoint: entry 0 shows the grid, and any other
                    // layout is drawn through ChangeImageLayout.
                    AllImagesGridVisible = true;
                    ImageLayoutVisible = false;

                }
                else
                {
                    AllImagesGridVisible = false;
                    ImageLayoutVisible = true;

                    //imagelayout_items_source constains the imagelayouts available and their templates
                    var images_to_draw = new Tuple<ITimepoint, IImageLayout>(selected_timepoint, selected_imagelayout);
                    OnChangeImageLayout(images_to_draw);
                }
                // The last step of the initial load chain, so the loading indicator goes off here.
                IsContentBusy = false;
            }
        }
        
        //2014-06-03, reload ONLY timepoints
        public void ReloadTimepoints(string timepoint_id)
        {
            // Guid.Parse throws for a malformed id before any request is made; the callback
            // compares each timepoint against this value.
            reload_timepoint_id = Guid.Parse(timepoint_id);

            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;

            // Only the timepoint list is fetched again; the images already loaded stay on the
            // objects that are no longer in the list.
            DataFactory.GetPatientTimePointsAsync(Program.GetOcean(), patient_id, new OceanAsyncCallback<List<ITimepoint>>(ReloadTimepointsCallBack));
        }

        /// <summary>
        /// Replaces the timepoint list and selects again the timepoint given to ReloadTimepoints,
        /// matched by Guid value rather than by string.
        /// </summary>
        private void ReloadTimepointsCallBack(IOceanAsyncResult<List<ITimepoint>> ar)
        {
            if(ar.Result != null && ar.Result.Count>0)
            { 
                // A non-empty result is needed; an empty or null one falls through to the
                // no-timepoints prompt below.
                TimepointItemsSource = ar.Result;

                //2014-06-04
                int idx_timepoint = TimepointItemsSource.FindIndex(x => Guid.Parse(x.ID).Equals(reload_timepoint_id));
                // If the id is not found, selected_timepoint still points at the entry from the
                // previous list and the selection text does not change.
                if (idx_timepoint >= 0)
                {
                    selected_timepoint = TimepointItemsSource[idx_timepoint];

                    //2014-08-08
                    TimepointSelection = selected_timepoint.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + selected_timepoint.Description;
                }

                TpDropDownVis = true;
                // The id is used once. The capture prompt then shows when the selected timepoint
                // has a null or empty Images list.
                reload_timepoint_id = Guid.Empty;

                //2014-09-29
                PromptCaptureVis = selected_timepoint.Images==null || (selected_timepoint.Images!=null && !selected_timepoint.Images.Any());
            }
            else
            {
                // With no timepoints left, every view is hidden and only the prompt with the
                // no-timepoints message stays.
                TpDropDownVis = false;
                LayoutDropDownVis = false;
                AllImagesGridVisible = false;
                ImageLayoutVisible = false;

                //show overlay prompting to capture images
                PromptCaptureMessage = Strings.msg_no_timepoints_exist;
                PromptCaptureVis = true;
            }

            // Cleared on both paths, which ends the busy state set in ReloadTimepoints.
            IsContentBusy = false;
        }

        //2014-08-26. Textual description of a captured image will be generated in this way PATIENTOTHERID+TIMEPOINTCODE.ITYPECODE;
        public void FinishedUploadTimepointImages(string timepoint_id)
        {
            // After an upload, every image of the timepoint that has no file name and no captured
            // image of the same type gets a generated file name. For example, other id "AB",
            // timepoint code 3 and type 7 give "AB03.I07".
            if(TimepointItemsSource!=null && TimepointItemsSource.Count>0 )
            { 
                // The timepoints are compared as parsed Guids, so each ID in the list and
                // timepoint_id must be Guid strings.
                int idx_timepoint = TimepointItemsSource.FindIndex(x => Guid.Parse(x.ID).Equals(Guid.Parse(timepoint_id)));
                if(idx_timepoint>=0)
                {
                    var timepoint = TimepointItemsSource[idx_timepoint];

                    //2014-04-02
                    string gallery_key = Guid.Parse(patient_id).ToString("B") + Guid.Parse(timepoint_id).ToString("B");
                    var gallery_images = Program.GetOceanCache().GetPatientImageCaptureData<List<PatientImageCaptureImage>>(gallery_key);
                    if (gallery_images != null && gallery_images.Count>=0)
                    {
                        // The index keeps step with the foreach so the write goes through
                        // timepoint.Images[index], which is the same entry as image.
                        int index = 0;
                        foreach (var image in timepoint.Images)
                        {
                            //the first time we display the captured images from Picture gallery, the image.ImageInfo.FileName is empty, consequently it triggers
                            //a HTTP call to the service to retrieve default info.image. 
                            //
                            //BUT... everytime we return from a capture, we'll have img.ImageInfo.FileName for the ones we just took, so we'll say that the image
                            //stored in LOCAL MODEL describing the timepoint == captured; it will also trigger HTTP call to the service to retrieve default info. image
                            //for the LEFT/RIGHT etc. that hasn't beeen capture yet
                            if (string.IsNullOrEmpty(image.ImageInfo.FileName) && gallery_images.FirstOrDefault(x => x.ImageType.Equals(image.ImageInfo.ImageType))==null)
                            {
                                timepoint.Images[index].ImageInfo.FileName = image.ImageInfo.PatientOtherID + image.ImageInfo.TimepointCode.ToString("00") + ".I" + image.ImageInfo.ImageType.ToString("00");
                            }

                            index += 1;
                        }

                        // The bound list is replaced only when the uploaded timepoint is the one
                        // on screen.
                        if(selected_timepoint.ID.Equals(timepoint.ID))
                        {
                            ImagesItemsSource = timepoint.Images;
                        }
                    }
                }
            }
        }

        //2014-06-04, reload images by timepoint_id
        public void ReloadTimepointImages(string timepoint_id)
        {
            // Finds the timepoint by Guid, selects it, and rebuilds its thumbnails right away on
            // the calling thread.
            reload_timepoint_id = Guid.Parse(timepoint_id);
            if (TimepointItemsSource != null && TimepointItemsSource.Count > 0)
            {
                //locate the reloaded timepoint within items_source
                int idx_timepoint = TimepointItemsSource.FindIndex(x => Guid.Parse(x.ID).Equals(reload_timepoint_id));
                // Reset straight after the lookup, so the field is only in use for the length of
                // this call.
                reload_timepoint_id = Guid.Empty;

                if (idx_timepoint >= 0)
                {
                    selected_timepoint = TimepointItemsSource[idx_timepoint];

                    //2014-08-08
                    TimepointSelection = selected_timepoint.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern) + " - " + selected_timepoint.Description;

                    // Called directly rather than queued, so the caller waits for every thumbnail
                    // request.
                    GetReloadImageThumbnails();
                }
            }
        }

        //2014-07-17, used by BTN_UPLOAD_COMPLETE to get all timepoints, or BTN_RELOAD_IMAGES_BY_TIMEPOINT_ID to get images for specific timepoints
        private void GetReloadImageThumbnails()
        {
            // Works like GetImageThumbnails, but it makes sure a list exists, removes local files
            // of captured images that are already uploaded, and always sets the dropdown and
            // prompt visibility itself.
            try
            {
                //2014-09-23. A timepoint may have no images attached, so make sure there's an (empty) list to work with
                if(selected_timepoint.Images == null)
                {
                    // An empty list lets the thumbnail calls and the capture merge run for a
                    // timepoint that has no images yet.
                    selected_timepoint.Images = new List<IPatientTimepointImage>();
                }
                // The same batch request as in GetImageThumbnails, but the argument after the
                // cache flag is false here.
                DataFactory.GetImages(Program.GetOcean(), patient_id, selected_timepoint.Images, _ThumbnailWidth, _ThumbnailWidth, true, false, Program.GetOceanCache(), null);

                foreach (IPatientTimepointImage image in selected_timepoint.Images)
                {
                    if (image.ThumbImage == null)
                    {
                        image.ThumbImage = DataFactory.GetImage(Program.GetOcean(), image.ImageInfo, _ThumbnailWidth, _ThumbnailWidth, Program.GetOceanCache());
                        image.Height = _ThumbnailWidth;
                        image.Width = _ThumbnailWidth;
                    }
                }

                if(Program.FeatureSupported(enumAppFeature.PatientImageCapture))
                { 
                    //key to retrieve the cached images CAPTURED from Picture gallery
                    string gallery_key = Guid.Parse(patient_id).ToString("B") + Guid.Parse(selected_timepoint.ID).ToString("B");

                    //grab from cache the images captured
                    var gallery_images = Program.GetOceanCache().GetPatientImageCaptureData<List<PatientImageCaptureImage>>(gallery_key);
                    if (gallery_images != null && gallery_images.Count > 0)
                    {
                        //Sometimes we request for more images than the server can provide, eg 10 clinical pictures but only 5 exists in DB,
                        //so we replace the thumb_img to display the captured
                        foreach (var pti in gallery_images)
                        {
                            var image = selected_timepoint.Images.FirstOrDefault(x => x.ImageInfo.ImageType.Equals(pti.ImageType));
                            if (image != null)
                            {
                                image.ThumbImage = pti.ThumbImage;

                                //2014-08-26, if the image has been uploaded, we only need its ImageInfo/ImageType and ThumbImage in order to replace thumbimage in grids. 
                                //We no longer need the original image file, so we delete it from 'images' folder
                                if(!string.IsNullOrEmpty(image.ImageInfo.FileName))
                                {
                                    // The server entry now shows the captured thumbnail, so the
                                    // local file is deleted and FileName is cleared. Because
                                    // FileName is then empty, ImageSelectedCommand no longer opens
                                    // this entry.
                                    DataFactory.DeleteImage(patient_other_id, image.ImageInfo.FileName, Program.GetOceanCache());
                                    image.ImageInfo.FileName = String.Empty;
                                }
                            }
                            else
                            {
                                //create a dummy ImageInfo
                                IPatientTimepointImage new_image = DataModelFactory.GetPatientTimepointImage();

                                // Same placeholder entry as in GetImageThumbnails, used for a
                                // captured type the server list does not contain.
                                IImageInfo2 newimg_info = DataModelFactory.GetImageInfo2();
                                newimg_info.ImageType = pti.ImageType;
                                newimg_info.TimepointCode = pti.TimepointCode;
                                newimg_info.PatientOtherID = patient_other_id;

                                new_image.ThumbImage = pti.ThumbImage;
                                new_image.Height = pti.Height;
                                new_image.Width = pti.Width;
                                new_image.ImageInfo = newimg_info;
                                selected_timepoint.Images.Add(new_image);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported without being thrown on; the finally block still publishes whatever
                // list was built.
                ExceptionHandler.HandleException(ex, true);
            }
            finally
            {
                // Publishes the list first, then picks the view from its count: a non-empty list
                // shows images, and an empty one shows the no-images prompt.
                ImagesItemsSource = selected_timepoint.Images;
                if (ImagesItemsSource.Count > 0)
                {
                    TpDropDownVis = true;
                    LayoutDropDownVis = true;

                    PromptCaptureVis = false;
                    // Entry 0 shows the grid, and any other layout is drawn by the view through
                    // ChangeImageLayout.
                    if (selected_imagelayout == ImageLayoutItemsSource[0])
                    {
                        AllImagesGridVisible = true;
                        ImageLayoutVisible = false;
                    }
                    else
                    {
                        AllImagesGridVisible = false;
                        ImageLayoutVisible = true;

                        //update the +Images grid            
                        var images_to_draw = new Tuple<ITimepoint, IImageLayout>(selected_timepoint, selected_imagelayout);
                        OnChangeImageLayout(images_to_draw);
                    }
                }
                else
                {
                    // The timepoint dropdown stays usable while the layout dropdown and both views
                    // are hidden behind the prompt.
                    TpDropDownVis = true;
                    LayoutDropDownVis = false;
                    AllImagesGridVisible = false;
                    ImageLayoutVisible = false;

                    //show overlay prompting to capture images
                    PromptCaptureMessage = Strings.msg_timepoints_has_no_images;
                    PromptCaptureVis = true;
                }
                
                // Ends the busy state on every path, including after an exception.
                IsContentBusy = false;
            }
        }
        
        
        /// <summary>
        /// Raises ImageLoaded only when a handler is attached, and wraps the given object as
        /// Content without changing it.
        /// </summary>
        private void OnImageLoaded(object obj)
        {
            if(ImageLoaded != null)
            {
                ImageLoaded(this, new ContentEventArgs() { Content = obj });
            }
        }

        //2014-04-10
        private void OnChangeImageLayout(object image_layout)
        {
            // Raises ChangeImageLayout only when a handler is attached; every caller passes a
            // timepoint and layout Tuple.
            if (ChangeImageLayout != null)
            {
                ChangeImageLayout(this, new ContentEventArgs() { Content = image_layout });
            }
        }    

        /// <summary>
        /// Text shown for the selected timepoint, built as the short date pattern of App.Locale, a
        /// dash, and the description.
        /// </summary>
        public string TimepointSelection
        {
            get { return timepoint_text; }
            protected set
            {
                if (timepoint_text != value)
                {
                    timepoint_text = value;
                    OnPropertyChanged("TimepointSelection");
                }
            }
        }

        /// <summary>
        /// The comparison is by reference, so changing the same list, for example adding the
        /// placeholder, raises no notification.
        /// </summary>
        public List<ITimepoint> TimepointItemsSource
        {
            get
            { 
                return timepoint_items_source;
            }
            protected set
            {
                if (timepoint_items_source != value)
                {
                    timepoint_items_source = value;
                    OnPropertyChanged("TimepointItemsSource");
                }
            }
        }

        /// <summary>
        /// Holds the name of the selected layout; entry 0 shows the "all images" label.
        /// </summary>
        public string ImageLayoutSelection
        {
            get { return imagelayout_text; }
            protected set
            {
                if (imagelayout_text != value)
                {
                    imagelayout_text = value;
                    OnPropertyChanged("ImageLayoutSelection");
                }
            }
        }

        /// <summary>
        /// Returns an empty string before any timepoint is selected, and also for the "none"
        /// placeholder, whose ID is empty.
        /// </summary>
        public string SelectedTimepointId
        {
            get
            {
                if (selected_timepoint != null)
                {
                    return selected_timepoint.ID;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Set in pairs with ImageLayoutVisible: one is true when images are shown, and both are
        /// false while the capture prompt is up.
        /// </summary>
        public bool AllImagesGridVisible
        {
            get
            {
                return all_images_grid_vis;
            }
            protected set
            {
                if (all_images_grid_vis != value)
                {
                    all_images_grid_vis = value;
                    OnPropertyChanged("AllImagesGridVisible");
                }
            }
        }

        public bool ImageLayoutVisible
        {
            get
            {
                return image_layout_vis;
            }
            protected set
            {
                if (image_layout_vis != value)
                {
                    image_layout_vis = value;
                    OnPropertyChanged("ImageLayoutVisible");
                }
            }
        }

        /// <summary>
        /// 2014-04-11
        /// </summary>
        public bool TpDropDownVis
        {
            // Hidden only when the patient has no timepoints in capture mode or after a reload.
            get
            {
                return tp_dropd_vis;
            }
            protected set
            {
                if (tp_dropd_vis != value)
                {
                    tp_dropd_vis = value;
                    OnPropertyChanged("TpDropDownVis");
                }
            }
        }

        public bool LayoutDropDownVis
        {
            // Hidden whenever there are no images to lay out, since picking a layout then has no
            // effect.
            get
            {
                return layout_dropd_vis;
            }
            protected set
            {
                if (layout_dropd_vis != value)
                {
                    layout_dropd_vis = value;
                    OnPropertyChanged("LayoutDropDownVis");
                }
            }
        }

        public bool PromptCaptureVis
        {
            // Shown over the content with PromptCaptureMessage whenever there are no timepoints or
            // the selected timepoint has no images.
            get
            {
                return prompt_capture_vis;
            }
            protected set
            {
                if (prompt_capture_vis != value)
                {
                    prompt_capture_vis = value;
                    OnPropertyChanged("PromptCaptureVis");
                }
            }
        }

        public string PromptCaptureMessage
        {
            // Set to either the no-timepoints or the no-images text before the prompt is shown.
            get { return prompt_capture_message; }
            protected set
            {
                if (prompt_capture_message != value)
                {
                    prompt_capture_message = value;
                    OnPropertyChanged("PromptCaptureMessage");
                }
            }
        }

        /// <summary>
        /// 2014-04-11
        /// </summary>
        public List<ImageLayout> ImageLayoutItemsSource
        {
            // Entry 0 is always the "all images" entry inserted by GetImageLayoutsCallBack, and
            // the other code compares against that entry by reference.
            get
            {
                return imagelayout_items_source;
            }
            protected set
            {
                if (imagelayout_items_source != value)
                {
                    imagelayout_items_source = value;
                    OnPropertyChanged("ImageLayoutItemsSource");
                }
            }
        }

        public List<IPatientTimepointImage> ImagesItemsSource
        {
            // Assigning the same list instance again raises no notification, even if entries were
            // added to it since the last assignment.
            get { return images_items_source; }
            protected set
            {
                if (images_items_source != value)
                {
                    images_items_source = value;
                    OnPropertyChanged("ImagesItemsSource");
                }
            }
        }
    }
}
