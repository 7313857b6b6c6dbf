/*
 * Runs a photo-capture flow for one patient. Its loading chain fetches the patient's timepoints,
 * the default timepoint names, the image descriptors and the capture sequences, each callback
 * starting the next. The user then picks a timepoint and either a sequence of image types or a
 * single image type. Once a capture session is obtained and renewed by a timer, each photo is kept
 * in the encrypted temp cache together with its edit history as JSON, under a key built from
 * patient id, timepoint id and image name. Previews, thumbnails and the collection grid are
 * rebuilt from that cache and from photos already stored for the timepoint. Uploading releases the
 * session, merges thumbnails into the cache and passes the list to PatientImageCaptureUploader.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.DataModel.Images;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Utils;
using MineVik.Utilitys;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;
using MineVik.MobileShared.Models;
using static MineVik.Data.Core.FileCache;
using MineVik.Data.Security;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Core.Images;
using System.Threading.Tasks;
using MineVik.Data.Core;
using ImageDataFactory = MineVik.Data.Images.DataFactory;
using SecurityDataFactory = MineVik.Data.Security.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Each bindable property raises OnPropertyChanged only when the new value differs from the
    /// stored one, so bindings get one notification per real change. Setters marked protected can
    /// be called only from this class and its subclasses.
    /// </summary>
    public class PatientImageCaptureViewModel : BaseViewModel
    {      
        /// <summary>
        /// Besides notifying, the setter writes the new value as a string into the most recent
        /// Render step of the render history, the history that ApplyAdjustments later replays. With
        /// no render history, or no Render step in it yet, only the field changes.
        /// </summary>
        private float brightness;
        public float Brightness
        {
            get { return this.brightness; }
            set
            {
                if (this.brightness != value)
                {
                    this.brightness = value;
                    if (current_image_temp_history_render != null)
                    {
                        // The filter is updated in place when the step already has it and added
                        // otherwise, so this setter never gives a step a second Brightness entry.
                        IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Render);
                        if (last != null)
                        {
                            if (last.Contains(ImageFilter.Brightness))
                            {
                                // ToString uses the current culture, and RestoreBackupAdjustments
                                // reads the value back with Single.Parse, which uses the current
                                // culture as well.
                                last[ImageFilter.Brightness].Value = brightness.ToString();
                            }
                            else
                            {
                                last.Add(ImageFilter.Brightness, brightness.ToString());
                            }
                        }
                    }
                    OnPropertyChanged("Brightness");
                }
            }
        }

        private float contrast;
        /// <summary>
        /// Same write-through as Brightness, for the Contrast filter. The neutral contrast used by
        /// SetupImageHistory and RestoreBackupAdjustments is 1, not 0.
        /// </summary>
        public float Contrast
        {
            get { return this.contrast; }
            set
            {
                if (this.contrast != value)
                {
                    this.contrast = value;
                    if (current_image_temp_history_render != null)
                    {
                        IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Render);
                        if (last != null)
                        {
                            if (last.Contains(ImageFilter.Contrast))
                            {
                                last[ImageFilter.Contrast].Value = contrast.ToString();
                            }
                            else
                            {
                                last.Add(ImageFilter.Contrast, contrast.ToString());
                            }
                        }
                    }
                    OnPropertyChanged("Contrast");
                }
            }
        }

        private float hue;
        /// <summary>
        /// Same write-through as Brightness, for the Hue filter. Its neutral value is 0.
        /// </summary>
        public float Hue
        {
            get { return this.hue; }
            set
            {
                if (this.hue != value)
                {
                    this.hue = value;
                    if (current_image_temp_history_render != null)
                    {
                        IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Render);
                        if (last != null)
                        {
                            if (last.Contains(ImageFilter.Hue))
                            {
                                last[ImageFilter.Hue].Value = hue.ToString();
                            }
                            else
                            {
                                last.Add(ImageFilter.Hue, hue.ToString());
                            }
                        }
                    }
                    OnPropertyChanged("Hue");
                }
            }
        }

        private float saturation;
        /// <summary>
        /// Same write-through as Brightness, for the Saturation filter. Its neutral value is 1,
        /// like contrast.
        /// </summary>
        public float Saturation
        {
            get { return this.saturation; }
            set
            {
                if (this.saturation != value)
                {
                    this.saturation = value;
                    if (current_image_temp_history_render != null)
                    {
                        IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Render);
                        if (last != null)
                        {
                            if (last.Contains(ImageFilter.Saturation))
                            {
                                last[ImageFilter.Saturation].Value = saturation.ToString();
                            }
                            else
                            {
                                last.Add(ImageFilter.Saturation, saturation.ToString());
                            }
                        }
                    }
                    OnPropertyChanged("Saturation");
                }
            }
        }

        private string crop;
        /// <summary>
        /// ConfirmEdit copies a non-empty Crop into the open history step. ClearHistory, CancelEdit
        /// and ConfirmEdit each set it back to an empty string.
        /// </summary>
        public string Crop
        {
            get { return this.crop; }
            set
            {
                if (this.crop != value)
                {
                    this.crop = value;
                    OnPropertyChanged("Crop");
                }
            }
        }

        private double rotation;
        /// <summary>
        /// Unlike the four adjustments, rotation is not written into the history when set.
        /// ConfirmEdit stores it together with RotationOffset as one "rotation:offset" string.
        /// </summary>
        public double Rotation
        {
            get { return this.rotation; }
            set
            {
                if (this.rotation != value)
                {
                    this.rotation = value;
                    OnPropertyChanged("Rotation");
                }
            }
        }

        private double rotation_offset;
        /// <summary>
        /// Reset to 0 together with Rotation each time a preview loads, an edit ends or the history
        /// is cleared.
        /// </summary>
        public double RotationOffset
        {
            get { return this.rotation_offset; }
            set
            {
                if (this.rotation_offset != value)
                {
                    this.rotation_offset = value;
                    OnPropertyChanged("RotationOffset");
                }
            }
        }

        private string bg_color;
        /// <summary>
        /// SetupImageHistory and ClearHistory start it at "#FFFFFF". ConfirmEdit writes a changed
        /// value into the latest Backup step, and CancelEdit restores it from there.
        /// </summary>
        public string BgColor
        {
            get { return this.bg_color; }
            set
            {
                if (this.bg_color != value)
                {
                    this.bg_color = value;
                    OnPropertyChanged("BgColor");
                }
            }
        }

        private double undo_opacity;
        /// <summary>
        /// The opacity properties back toolbar buttons. The history methods set them to 0
        /// (invisible), 0.5 (dimmed) or 1 (full).
        /// </summary>
        public double UndoOpacity
        {
            get { return this.undo_opacity; }
            protected set
            {
                if (this.undo_opacity != value)
                {
                    this.undo_opacity = value;
                    OnPropertyChanged("UndoOpacity");
                }
            }
        }

        private double redo_opacity;
        /// <summary>
        /// Set to 0.5 once a new step is added, since nothing is left to redo. Set to 1 after an
        /// undo.
        /// </summary>
        public double RedoOpacity
        {
            get { return this.redo_opacity; }
            protected set
            {
                if (this.redo_opacity != value)
                {
                    this.redo_opacity = value;
                    OnPropertyChanged("RedoOpacity");
                }
            }
        }

        private double next_opacity;
        /// <summary>
        /// Starts at 0.5 in the constructor. It becomes 1 once a timepoint, sequence or single
        /// image is chosen, or when BackSelected runs.
        /// </summary>
        public double NextOpacity
        {
            get { return this.next_opacity; }
            protected set
            {
                if (this.next_opacity != value)
                {
                    this.next_opacity = value;
                    OnPropertyChanged("NextOpacity");
                }
            }
        }

        private double save_opacity;
        /// <summary>
        /// ResetImageCaptureVars dims it to 0.5 for a new capture, and SaveImage raises it to 1
        /// after the first save.
        /// </summary>
        public double SaveOpacity
        {
            get { return this.save_opacity; }
            protected set
            {
                if (this.save_opacity != value)
                {
                    this.save_opacity = value;
                    OnPropertyChanged("SaveOpacity");
                }
            }
        }

        private double collections_opacity;
        /// <summary>
        /// ResetImageCaptureVars sets it to 1 in sequence mode and to 0 in single mode, where the
        /// grid has only one slot.
        /// </summary>
        public double CollectionsOpacity
        {
            get { return this.collections_opacity; }
            protected set
            {
                if (this.collections_opacity != value)
                {
                    this.collections_opacity = value;
                    OnPropertyChanged("CollectionsOpacity");
                }
            }
        }

        /// <summary>
        /// Exposes the render copy of the history. SaveImage and UpdateUploadImage serialize this
        /// copy, so steps that were undone but kept in master for redo are not saved.
        /// </summary>
        public IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> CurrentHistory
        { get { return this.current_image_temp_history_render; } }

        /// <summary>
        /// Slot being captured or previewed. SwipeLeft and SwipeRight keep it within 0 to
        /// CaptureCount - 1, and it indexes capt_thumbs, prev_thumbs and the sequence's ImageItems.
        /// </summary>
        private int image_index;
        public int CurrentImageIndex { get { return this.image_index; } }

        private int upload_image_index;
        /// <summary>
        /// Returns upload_prev_image_index, the position in UploadItemSource that the upload
        /// preview currently shows.
        /// </summary>
        public int UploadCurrentImageIndex { get { return this.upload_prev_image_index; } }

        /// <summary>
        /// Number of slots in this capture: the selected sequence's ImageItems count in sequence
        /// mode, or 1 in single mode. Set by ResetImageCaptureVars.
        /// </summary>
        public int CaptureCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// Filter set of the history step most recently opened by AddHistory. ConfirmEdit writes
        /// rotation and crop into it.
        /// </summary>
        private IndexedDictionary<ImageFilter, string> current_temp_history;

        /// <summary>
        /// Number of history steps currently applied. It equals master's count unless steps have
        /// been undone. SetupImageHistory starts it at 1, and SetupUploadImagEditPage starts it at
        /// the cached history's length.
        /// </summary>
        private int current_image_temp_history_index;

        /// <summary>
        /// Master keeps every step, including undone ones that RedoHistory can bring back. Render
        /// holds the applied steps. After assignments such as render = master they are the same
        /// object, so a change to one shows in the other. GetRange assigns render a prefix of
        /// master instead.
        /// </summary>
        private IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> current_image_temp_history_master;
        private IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> current_image_temp_history_render;

        /// <summary>
        /// Counts the slots that hold a captured thumbnail. Slots start as null, so untouched ones
        /// are not counted; for example, 3 slots with photos in the first and third give 2.
        /// capt_thumbs is created only by ResetImageCaptureVars.
        /// </summary>
        public int NumCapturedImages
        {
            get
            {
                int num = 0;
                foreach (byte[] capt_thumb in capt_thumbs)
                {
                    if (capt_thumb != null)
                        num++;
                }
                return num;
            }
        }

        private byte[] upload_edit_image;
        /// <summary>
        /// Down-sampled cached capture without edits, loaded by SetupUploadImagEditPage.
        /// UpdateUploadImage replays the whole current history on it to build the upload preview.
        /// </summary>
        public byte[] UploadEditImage
        {
            get { return this.upload_edit_image; }
            protected set
            {
                this.upload_edit_image = value;
            }
        }

        /// <summary>
        /// Set from outside this class while an edit is open. ConfirmEdit keeps the open step only
        /// when it is true; both ConfirmEdit and CancelEdit reset it to false.
        /// </summary>
        public bool EditDirty
        {
            get;
            set;
        }

        /// <summary>
        /// Two pages, "Sequence" then "Images", created in the constructor. Each page item carries
        /// this view model as VM.
        /// </summary>
        public ObservableCollection<CaptureSequenceItem> carousel_items;
        public ObservableCollection<CaptureSequenceItem> CarouselItems
        {
            get { return this.carousel_items; }
            protected set
            {
                if (this.carousel_items != value)
                {
                    this.carousel_items = value;
                    OnPropertyChanged("CarouselItems");
                }
            }
        }

        /// <summary>
        /// Filled with the default timepoint names by GetDefaultTimepointNamesCallBack. It is
        /// cleared first, so a failed fetch leaves it empty.
        /// </summary>
        private ObservableCollection<string> timepoint_names;
        public ObservableCollection<string> TimepointNameItemSource
        {
            get { return this.timepoint_names; }
            protected set
            {
                if (this.timepoint_names != value)
                {
                    this.timepoint_names = value;
                    OnPropertyChanged("TimepointNameItemSource");
                }
            }
        }

        /// <summary>
        /// Part of every temp-cache key. StartUploading parses it with Guid.Parse, so it must be a
        /// valid Guid string by then.
        /// </summary>
        private string patient_id;

        private bool tp_list_vis;
        /// <summary>
        /// Shown once there is at least one timepoint, either from GenerateTimepointOptions,
        /// GetTimepointsCallBack or a newly added timepoint.
        /// </summary>
        public bool TpListVis
        {
            get { return this.tp_list_vis; }
            protected set
            {
                if (this.tp_list_vis != value)
                {
                    this.tp_list_vis = value;
                    OnPropertyChanged("TpListVis");
                }
            }
        }

        /// <summary>
        /// The chosen timepoint. Its Id is part of every temp-cache key, so capture, preview and
        /// upload methods all dereference it and need it set first.
        /// </summary>
        private SelectableTimepointItem selected_timepoint;
        public SelectableTimepointItem SelectedTimepoint
        {
            get { return this.selected_timepoint; }
        }

        /// <summary>
        /// Timepoints passed to the constructor or fetched for the patient. SetupImageCapture looks
        /// up existing_tp here by ID. AddTimePointCallback adds only to TimepointItemSource, not to
        /// this list.
        /// </summary>
        private List<ITimepoint> timepoints;

        private ObservableCollection<SelectableTimepointItem> timepoint_item_source;
        public ObservableCollection<SelectableTimepointItem> TimepointItemSource
        {
            get { return this.timepoint_item_source; }
            protected set
            {
                if (this.timepoint_item_source != value)
                {
                    this.timepoint_item_source = value;
                    OnPropertyChanged("TimepointItemSource");
                }
            }
        }

        /// <summary>
        /// Image type chosen in single mode. Its Title is the image name used in cache keys and
        /// tiles, and its Id is the descriptor ID as a string.
        /// </summary>
        private SelectableIdItem selected_capture_image;
        public SelectableIdItem SelectedCaptureImage { get { return this.selected_capture_image; } }

        public ObservableCollection<SelectableIdItem> capture_image_items;
        public ObservableCollection<SelectableIdItem> CaptureImageItems
        {
            get { return this.capture_image_items; }
            protected set
            {
                if (this.capture_image_items != value)
                {
                    this.capture_image_items = value;
                    OnPropertyChanged("CaptureImageItems");
                }
            }
        }

        /// <summary>
        /// UI item for the chosen sequence. Its ImageItems names are indexed by slot, so slot i's
        /// image name and cache key suffix both come from ImageItems[i].
        /// </summary>
        private SelectableSequenceItem selected_capture_sequence;
        public SelectableSequenceItem SelectedCaptureSequence { get { return this.selected_capture_sequence; } }

        public ObservableCollection<SelectableSequenceItem> capture_sequence_items;
        public ObservableCollection<SelectableSequenceItem> CaptureSequenceItems
        {
            get { return this.capture_sequence_items; }
            protected set
            {
                if (this.capture_sequence_items != value)
                {
                    this.capture_sequence_items = value;
                    OnPropertyChanged("CaptureSequenceItems");
                }
            }
        }

        private string image_name;
        /// <summary>
        /// Name shown for the current slot, or for the single chosen image. SetupImageHistory and
        /// SelectSingleImage update it.
        /// </summary>
        public string ImageName
        {
            get { return this.image_name; }
            protected set
            {
                if (this.image_name != value)
                {
                    this.image_name = value;
                    OnPropertyChanged("ImageName");
                }
            }
        }

        private string sequence_name;
        public string SequenceName
        {
            get { return this.sequence_name; }
            protected set
            {
                if (this.sequence_name != value)
                {
                    this.sequence_name = value;
                    OnPropertyChanged("SequenceName");
                }
            }
        }

        private string timepoint_name;
        public string TimepointName
        {
            get { return this.timepoint_name; }
            protected set
            {
                if (this.timepoint_name != value)
                {
                    this.timepoint_name = value;
                    OnPropertyChanged("TimepointName");
                }
            }
        }

        private string timepoint_date;
        public string TimepointDate
        {
            get { return this.timepoint_date; }
            protected set
            {
                if (this.timepoint_date != value)
                {
                    this.timepoint_date = value;
                    OnPropertyChanged("TimepointDate");
                }
            }
        }

        private string upload_details;
        /// <summary>
        /// Caption for the upload button, such as "Upload 2 Images". It counts only items whose
        /// IsSelected is true.
        /// </summary>
        public string UploadDetails
        {
            get { return this.upload_details; }
            protected set
            {
                if (this.upload_details != value)
                {
                    this.upload_details = value;
                    OnPropertyChanged("UploadDetails");
                }
            }
        }

        /// <summary>
        /// Filled by the loading callbacks. images drives every lookup between descriptor ID, name
        /// and type code, so those lookups need GetImageNameListCallBack to have run.
        /// </summary>
        private List<ImageSequence> sequences;
        /// <summary>
        /// Data object behind selected_capture_sequence. Each value in its ImageTypes, plus one, is
        /// matched against ImageDescriptor.ID.
        /// </summary>
        private ImageSequence selected_sequence;
        private List<ImageDescriptor> images;
        /// <summary>
        /// prev_thumbs and capt_thumbs are parallel per-slot lists of length CaptureCount.
        /// prev_thumbs holds thumbnails of photos already stored for the timepoint, and capt_thumbs
        /// those of photos taken now; null marks an empty slot.
        /// </summary>
        private List<byte[]> prev_thumbs;
        private List<byte[]> capt_thumbs;

        private byte[] prev_image;
        /// <summary>
        /// Screen-sized preview of the current slot. For a new capture it has the cached edits
        /// applied; otherwise it is the stored photo.
        /// </summary>
        public byte[] PrevImage
        {
            get { return this.prev_image; }
            protected set
            {
                if (this.prev_image != value)
                {
                    this.prev_image = value;
                    OnPropertyChanged("PrevImage");
                }
            }
        }

        private byte[] old_prev_image;
        /// <summary>
        /// Screen-sized stored photo of the current slot, fetched when the slot also has a new
        /// capture. It is shown only when OldPrevImageVis is true.
        /// </summary>
        public byte[] OldPrevImage
        {
            get { return this.old_prev_image; }
            protected set
            {
                if (this.old_prev_image != value)
                {
                    this.old_prev_image = value;
                    OnPropertyChanged("OldPrevImage");
                }
            }
        }

        private byte[] prev_image_thumb;
        public byte[] PrevImageThumbnail
        {
            get { return this.prev_image_thumb; }
            protected set
            {
                if (this.prev_image_thumb != value)
                {
                    this.prev_image_thumb = value;
                    OnPropertyChanged("PrevImageThumbnail");
                }
            }
        }

        private bool prev_image_ai_vis;
        /// <summary>
        /// Loading indicator for the preview. It is set true when a load starts and false when the
        /// image arrives or there is nothing to load.
        /// </summary>
        public bool PrevImageAiVis
        {
            get { return this.prev_image_ai_vis; }
            protected set
            {
                if (this.prev_image_ai_vis != value)
                {
                    this.prev_image_ai_vis = value;
                    OnPropertyChanged("PrevImageAiVis");
                }
            }
        }

        private bool old_prev_image_vis;
        public bool OldPrevImageVis
        {
            get { return this.old_prev_image_vis; }
            protected set
            {
                if (this.old_prev_image_vis != value)
                {
                    this.old_prev_image_vis = value;
                    OnPropertyChanged("OldPrevImageVis");
                }
            }
        }

        private bool no_image_cap_vis;
        /// <summary>
        /// Set by LoadPreviewImage when the current slot has neither a new capture nor a stored
        /// photo.
        /// </summary>
        public bool NoImageCapVis
        {
            get { return this.no_image_cap_vis; }
            protected set
            {
                if (this.no_image_cap_vis != value)
                {
                    this.no_image_cap_vis = value;
                    OnPropertyChanged("NoImageCapVis");
                }
            }
        }

        /// <summary>
        /// Index into UploadItemSource that the upload preview shows. It is changed only by the
        /// upload swipe and select methods, which keep it in range.
        /// </summary>
        private int upload_prev_image_index;
        public int UploadCaptureCount { get { return UploadItemSource.Count; } }

        private byte[] upload_prev_image;
        /// <summary>
        /// Edited, screen-sized capture of the upload item shown. UpdateUploadImage sets it to the
        /// edited UploadEditImage.
        /// </summary>
        public byte[] UploadPrevImage
        {
            get { return this.upload_prev_image; }
            protected set
            {
                if (this.upload_prev_image != value)
                {
                    this.upload_prev_image = value;
                    OnPropertyChanged("UploadPrevImage");
                }
            }
        }

        private byte[] upload_old_prev_image;
        /// <summary>
        /// Stored photo that the shown upload item would replace. It is loaded only when the item
        /// has PrevImageData.
        /// </summary>
        public byte[] UploadOldPrevImage
        {
            get { return this.upload_old_prev_image; }
            protected set
            {
                if (this.upload_old_prev_image != value)
                {
                    this.upload_old_prev_image = value;
                    OnPropertyChanged("UploadOldPrevImage");
                }
            }
        }
        private bool upload_prev_image_ai_vis;
        public bool UploadPrevImageAiVis
        {
            get { return this.upload_prev_image_ai_vis; }
            protected set
            {
                if (this.upload_prev_image_ai_vis != value)
                {
                    this.upload_prev_image_ai_vis = value;
                    OnPropertyChanged("UploadPrevImageAiVis");
                }
            }
        }

        private bool upload_old_prev_image_vis;
        public bool UploadOldPrevImageVis
        {
            get { return this.upload_old_prev_image_vis; }
            protected set
            {
                if (this.upload_old_prev_image_vis != value)
                {
                    this.upload_old_prev_image_vis = value;
                    OnPropertyChanged("UploadOldPrevImageVis");
                }
            }
        }

        private string upload_image_name;
        public string UploadImageName
        {
            get { return this.upload_image_name; }
            protected set
            {
                if (this.upload_image_name != value)
                {
                    this.upload_image_name = value;
                    OnPropertyChanged("UploadImageName");
                }
            }
        }

        private ObservableCollection<PatientImageCaptureItem> upload_item_source;
        /// <summary>
        /// Items offered for upload, rebuilt by CreateUploadImageList from CollectionItemSource.
        /// The handler set up in the constructor subscribes to each item's PropertyChanged so the
        /// caption follows selection.
        /// </summary>
        public ObservableCollection<PatientImageCaptureItem> UploadItemSource
        {
            get { return this.upload_item_source; }
            protected set
            {
                if (this.upload_item_source != value)
                {
                    this.upload_item_source = value;
                    OnPropertyChanged("UploadItemSource");
                }
            }
        }

        /// <summary>
        /// Snapshot of the selected upload items, taken at the start of StartUploading.
        /// </summary>
        private List<PatientImageCaptureItem> finalized_upload_item_source;

        /// <summary>
        /// Stored timepoint matching the selection, or null for one with no stored record.
        /// GetTimepointImagesCallBack narrows its Images to the image types this capture can
        /// replace.
        /// </summary>
        private ITimepoint existing_tp;
        /// <summary>
        /// Position in existing_tp.Images of the photo loaded for slot 0. InitialThumbImageLoaded
        /// stores the thumbnail back on that entry.
        /// </summary>
        private int initial_prev_tn_load_index;

        /// <summary>
        /// Side of the square thumbnail and of the collection tile, computed in the constructor
        /// from the shorter page side.
        /// </summary>
        private int thumb_dimen;
        private int collection_dimen;
        /// <summary>
        /// Device pixel size in portrait order, the width being the smaller side. Used as the
        /// DownSample target for full previews.
        /// </summary>
        private int screen_width;
        private int screen_height;

        /// <summary>
        /// Chooses between the sequence and the single-image selection wherever a name, slot or
        /// image type is needed.
        /// </summary>
        private CaptureType capture_mode;
        /// <summary>
        /// Image type codes of the selected sequence in slot order, so IndexOf(type) gives a
        /// photo's slot. -1 means the type is not in the sequence.
        /// </summary>
        private List<int> sequence_image_types;

        /// <summary>
        /// Session from GetDICaptureSessionAsync. A held session with a SessionId is released by
        /// ReleaseDICaptureSession or before uploading.
        /// </summary>
        private Session capture_license_session;
        /// <summary>
        /// Timer created by the session callbacks to request the session again after 90 seconds.
        /// </summary>
        private Timer KeepSessionAliveTimer;

        private bool collections_grid_vis;
        public bool CollectionsGridVis
        {
            get { return this.collections_grid_vis; }
            protected set
            {
                if (this.collections_grid_vis != value)
                {
                    this.collections_grid_vis = value;
                    OnPropertyChanged("CollectionsGridVis");
                }
            }
        }

        private ObservableCollection<PatientImageCaptureItem> collection_item_source;
        /// <summary>
        /// Grid tiles, at most one per slot, found by their Index. Methods that add tiles replace
        /// the collection with a new one ordered by Index, so bindings receive a new instance
        /// rather than a move.
        /// </summary>
        public ObservableCollection<PatientImageCaptureItem> CollectionItemSource
        {
            get { return this.collection_item_source; }
            protected set
            {
                if (this.collection_item_source != value)
                {
                    this.collection_item_source = value;
                    OnPropertyChanged("CollectionItemSource");
                }
            }
        }

        #region Events
        /// <summary>
        /// Raised once the stored photos for the selected timepoint have been handled, or when
        /// there are none, right after IsContentBusy is cleared.
        /// </summary>
        public event EventHandler<EventArgs> LoadedTPImages;
        private void OnLoadedTPImages()
        {
            if (LoadedTPImages != null)
                LoadedTPImages(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by SelectItemInCollection after the preview for the chosen tile has started
        /// loading.
        /// </summary>
        public event EventHandler<EventArgs> ShowImagePreview;
        private void OnShowImagePreview()
        {
            if (ShowImagePreview != null)
                ShowImagePreview(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by StartUploading with the selected timepoint's Id as Content, before the
        /// uploader is started.
        /// </summary>
        public event EventHandler<ContentEventArgs> ImagesUploaded;
        private void OnImagesUploaded(string timepoint_id)
        {
            if (ImagesUploaded != null)
                ImagesUploaded(this, new ContentEventArgs() { Content = timepoint_id });
        }

        /// <summary>
        /// Raised by AddTimePointCallback with true or false as Content, depending on whether the
        /// server returned a timepoint.
        /// </summary>
        public event EventHandler<ContentEventArgs> TimepointAdded;
        private void OnTimepointAdded(bool success)
        {
            if (TimepointAdded != null)
                TimepointAdded(this, new ContentEventArgs() { Content = success });
        }

        /// <summary>
        /// Raised at the end of SelectTimepoint. The invoker is public, so the view can raise it as
        /// well.
        /// </summary>
        public event EventHandler<EventArgs> CaptureSequenceSelected;
        public void OnCaptureSequenceSelected()
        {
            if (CaptureSequenceSelected != null)
                CaptureSequenceSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Public invoker, with no caller in this class.
        /// </summary>
        public event EventHandler<EventArgs> CaptureImageSelected;
        public void OnCaptureImageSelected()
        {
            if (CaptureImageSelected != null)
                CaptureImageSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the first session request returns no session or one with a null expiration
        /// date.
        /// </summary>
        public event EventHandler<EventArgs> NoAvailableLicenses;
        private void OnNoAvailableLicenses()
        {
            if (NoAvailableLicenses != null)
                NoAvailableLicenses(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised at the end of the loading chain. Its Content is CaptureEntrance.AddTimepoint when
        /// there are no timepoints, or CaptureEntrance.TimepointSelected when one was preselected.
        /// </summary>
        public event EventHandler<ContentEventArgs> ImageCaptureEntrance;
        private void OnImageCaptureEntrance(CaptureEntrance entrance)
        {
            if (ImageCaptureEntrance != null)
                ImageCaptureEntrance(this, new ContentEventArgs() { Content = entrance });
        }
        #endregion

        /// <summary>
        /// tps may be null, in which case the timepoints are fetched for patientid. tp_id chooses
        /// which of the given timepoints starts selected; without a match the last one is selected.
        /// </summary>
        public PatientImageCaptureViewModel(string patientid, List<ITimepoint> tps, string tp_id)
        {
            this.patient_id = patientid;
            this.timepoints = tps;

            this.TpListVis = false;

            double display_page_width = App.PageWidth;
            double display_page_height = App.PageHeight;
            // Sizes come from the shorter page side, so they do not change with orientation.
            // Example: a 400 by 800 page gives thumbnails of 108 and tiles of 88.
            if (display_page_width < display_page_height)
            {
                this.thumb_dimen = (int)(display_page_width * 0.27);
                this.collection_dimen = (int)(display_page_width * 0.22);
            }
            else
            {
                this.thumb_dimen = (int)(display_page_height * 0.27);
                this.collection_dimen = (int)(display_page_height * 0.22);
            }

            // Pixel size is stored in portrait order whatever the orientation. A 1920 by 1080
            // report becomes width 1080 and height 1920.
            if (App.PhonePixelWidth < App.PhonePixelHeight)
            {
                this.screen_width = (int)App.PhonePixelWidth;
                this.screen_height = (int)App.PhonePixelHeight;
            }
            else
            {
                this.screen_width = (int)App.PhonePixelHeight;
                this.screen_height = (int)App.PhonePixelWidth;
            }

            CarouselItems = new ObservableCollection<CaptureSequenceItem>();
            CarouselItems.Add(new CaptureSequenceItem { PageTitle = "Sequence", VM = this });     // pg 1
            CarouselItems.Add(new CaptureSequenceItem { PageTitle = "Images", VM = this });     // pg 2

            TimepointItemSource = new ObservableCollection<SelectableTimepointItem>();
            TimepointNameItemSource = new ObservableCollection<string>();
            CaptureImageItems = new ObservableCollection<SelectableIdItem>();
            CaptureSequenceItems = new ObservableCollection<SelectableSequenceItem>();
            CollectionItemSource = new ObservableCollection<PatientImageCaptureItem>();
            UploadItemSource = new ObservableCollection<PatientImageCaptureItem>();

            // Removal unsubscribes and addition subscribes, so each item in the collection reports
            // IsSelected changes to UploadItemChanged. Additions also refresh the caption right
            // away.
            UploadItemSource.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (PatientImageCaptureItem item in e.OldItems)
                    {
                        item.PropertyChanged -= UploadItemChanged;
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (PatientImageCaptureItem item in e.NewItems)
                    {
                        item.PropertyChanged += UploadItemChanged;
                    }
                    if (selected_timepoint != null)
                    {
                        TimepointDate = selected_timepoint.Date;
                        int upload_item_count = UploadItemSource.Where(x => x.IsSelected).Count();
                        // Example: two selected items give "Upload 2 Images", one gives "Upload 1
                        // Image", and none gives "Upload 0 Images".
                        string item_title = upload_item_count != 1 ? $"{upload_item_count} Images" : $"{upload_item_count} Image";
                        UploadDetails = $"{"Upload"} {item_title}";
                    }
                }
            };

            // Filled per capture by SetupImageCapture. It is created here so that lookups before a
            // sequence capture find an empty list.
            this.sequence_image_types = new List<int>();

            this.ImageName = string.Empty;
            this.SequenceName = string.Empty;

            // Next starts dimmed until a choice is made.
            this.NextOpacity = 0.5;
            this.EditDirty = false;

            // The busy indicator stays on through the whole loading chain.
            // GetSequenceListCallBack, the last link, turns it off.
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // Three starts: no list but a patient id fetches timepoints first; an empty list skips
            // straight to names; otherwise options are built now with tp_id selected, then the
            // names are fetched.
            if (this.timepoints == null && !string.IsNullOrEmpty(patientid))
            {
                ImageDataFactory.GetPatientTimePointsAsync(Program.GetOcean(), patient_id, GetTimepointsCallBack);
            }
            else if (this.timepoints.Count.Equals(0))
            {
                ImageDataFactory.GetDefaultTimePointNamesAsync(Program.GetOcean(), GetDefaultTimepointNamesCallBack);
            }
            else
            {
                GenerateTimepointOptions(tp_id);
                ImageDataFactory.GetDefaultTimePointNamesAsync(Program.GetOcean(), GetDefaultTimepointNamesCallBack);
            }
        }

        /// <summary>
        /// Reacts only to IsSelected. It needs a selected timepoint, whose date is refreshed along
        /// with the caption.
        /// </summary>
        private void UploadItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && selected_timepoint != null)
            {
                TimepointDate = selected_timepoint.Date;
                int upload_item_count = UploadItemSource.Where(x => x.IsSelected).Count();
                string item_title = upload_item_count != 1 ? $"{upload_item_count} Images" : $"{upload_item_count} Image";
                UploadDetails = $"{"Upload"} {item_title}";
            }
        }

        #region Network Callbacks
        /// <summary>
        /// First link of the chain started by the constructor. It selects the last timepoint, since
        /// no tp_id is passed. On a failed fetch timepoints stays null, and the chain still
        /// continues with the default names.
        /// </summary>
        private void GetTimepointsCallBack(IOceanAsyncResult<List<ITimepoint>> ar)
        {
            if (ar != null && ar.Result != null)
            {
                this.timepoints = ar.Result;
                // Visible only when the patient has at least one timepoint.
                this.TpListVis = timepoints.Count == 0 ? false : true;
                GenerateTimepointOptions();
            }
            ImageDataFactory.GetDefaultTimePointNamesAsync(Program.GetOcean(), GetDefaultTimepointNamesCallBack);
        }

        /// <summary>
        /// Second link. It replaces the timepoint name list with the server's names, then asks for
        /// the image descriptors.
        /// </summary>
        private void GetDefaultTimepointNamesCallBack(IOceanAsyncResult<List<string>> ar)
        {
            TimepointNameItemSource.Clear();
            if (ar.Result != null && ar.Result.Count > 0)
            {
                foreach (string x in ar.Result)
                {
                    TimepointNameItemSource.Add(x);
                }
            }
            ImageDataFactory.GetImageDescriptorsAsync(Program.GetOcean(), GetImageNameListCallBack);
        }

        /// <summary>
        /// Third link. It keeps the descriptors in images and lists each one as a selectable item
        /// with its numeric ID as a string, then asks for the sequences.
        /// </summary>
        private void GetImageNameListCallBack(IOceanAsyncResult<List<ImageDescriptor>> ar)
        {
            CaptureImageItems.Clear();
            if (ar.Result != null && ar.Result.Count > 0)
            {
                images = ar.Result;
                foreach (ImageDescriptor img in images)
                {
                    SelectableIdItem img_item = new SelectableIdItem() { Id = img.ID.ToString(), Title = img.Name };
                    CaptureImageItems.Add(img_item);
                }
            }
            ImageDataFactory.GetAllCaptureSequencesAsync(Program.GetOcean(), GetSequenceListCallBack);
        }

        /// <summary>
        /// Last link. Each sequence becomes an item whose ImageItems are descriptor names in
        /// sequence order. The sequence whose ID matches the cached ImageCaptureSequenceID is
        /// preselected.
        /// </summary>
        private void GetSequenceListCallBack(IOceanAsyncResult<List<ImageSequence>> ar)
        {
            CaptureSequenceItems.Clear();

            // SelectSequence stores the user's choice under this key, so the previous sequence
            // comes back selected on the next visit.
            int seq_id = Program.GetOceanCache().GetData<int>(CacheScope.Server, "ImageCaptureSequenceID");
            if (ar.Result != null && ar.Result.Count > 0)
            {
                sequences = ar.Result;

                foreach (ImageSequence seq in sequences)
                {
                    SelectableSequenceItem seq_item = new SelectableSequenceItem
                    {
                        Id = seq.ID.ToString(),
                        Title = seq.Name,
                        ImageItems = new List<string>(),
                        IsSelected = seq_id == seq.ID
                    };
                    if (seq_item.IsSelected)
                    {
                        selected_capture_sequence = seq_item;
                        // The data object is found by parsing the item's string Id back to an int.
                        selected_sequence = sequences.Find(x => x.ID.Equals(int.Parse(selected_capture_sequence.Id)));
                        SequenceName = selected_capture_sequence.Title;
                    }
                    foreach (int img_desc_id in seq.ImageTypes)
                    {
                        // Example: a sequence type value of 4 is matched to the descriptor with ID
                        // 5. Values without a matching descriptor add no name.
                        ImageDescriptor temp_img = images.Find(x => x.ID.Equals((img_desc_id + 1)));
                        if (temp_img != null)
                            seq_item.ImageItems.Add(temp_img.Name);
                    }
                    CaptureSequenceItems.Add(seq_item);
                }
            }
            // No visits means the flow opens on adding a visit. Otherwise the visit selected by
            // GenerateTimepointOptions is selected again and the flow moves on.
            if (timepoints == null || timepoints.Count.Equals(0))
            {
                OnImageCaptureEntrance(CaptureEntrance.AddTimepoint);
            }
            else if (selected_timepoint != null)
            {
                SelectTimepoint(selected_timepoint);
                OnImageCaptureEntrance(CaptureEntrance.TimepointSelected);
            }
            // Turned off here whichever entrance is raised, ending the busy state set in the
            // constructor.
            IsContentBusy = false;
        }
        #endregion

        /// <summary>
        /// Going back keeps the earlier choice, so Next is made available again.
        /// </summary>
        public void BackSelected()
        {
            this.NextOpacity = 1;
        }

        /// <summary>
        /// Caches the raw capture and the JSON of the render history, then builds the edited
        /// preview, thumbnail and tile. The key is PatientImageCapture plus patient id, timepoint
        /// id and image name, the form LoadPreviewImage, UpdateUploadImage and StartUploading
        /// rebuild.
        /// </summary>
        public void SaveImage(byte[] image_data)
        {
            this.SaveOpacity = 1;
            // Example: patient "p1", timepoint "t1" and image "Front" give the key
            // "PatientImageCapturep1t1Front". Two slots with the same name would share one entry.
            string new_id = $"PatientImageCapture{patient_id}{selected_timepoint.Id}";
            if (capture_mode == CaptureType.Sequence)
            {
                new_id += selected_capture_sequence.ImageItems[image_index]; 
            }
            else
            {
                new_id += selected_capture_image.Title;
            }

            CaptureImageInfo img_info = new CaptureImageInfo()
            {
                ImageData = image_data,
                EditHistory = JsonConvert.SerializeObject(CurrentHistory)
            };

            // The unedited bytes are cached, and edits are replayed from EditHistory each time the
            // photo is shown or uploaded. Editing the history later therefore never stacks on
            // earlier edits.
            Program.GetOceanCache().SetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, new_id, img_info);

            // Edits are applied once here for both the full preview and the thumbnail.
            image_data = DependencyService.Get<IImageEditing>().ApplyAdjustments(image_data, CurrentHistory);

            this.PrevImage = DependencyService.Get<IImageEditing>().DownSample(image_data, screen_width, screen_height);

            // The thumbnail goes into the slot, which makes NumCapturedImages count it and makes
            // LoadPreviewImage load this slot from the cache.
            capt_thumbs[image_index] = DependencyService.Get<IImageEditing>().DownSample(image_data, thumb_dimen, thumb_dimen);
            PrevImageThumbnail = capt_thumbs[image_index];

            // A tile already at this index came from a stored photo or an earlier save. A new tile
            // is marked IsNew, which CreateUploadImageList requires.
            PatientImageCaptureItem collection_item = CollectionItemSource.FirstOrDefault(x => x.Index.Equals(image_index));
            if (collection_item == null)
            {
                string image_name = string.Empty;
                if (capture_mode.Equals(CaptureType.Sequence))
                {
                    image_name = selected_capture_sequence.ImageItems[image_index];
                }
                else
                {
                    image_name = selected_capture_image.Title;
                }
                CollectionItemSource.Add(new PatientImageCaptureItem
                {
                    ImageName = image_name,
                    ImageData = capt_thumbs[image_index],
                    Width = collection_dimen,
                    Height = collection_dimen,
                    Index = image_index,
                    IsNew = true
                });
            }
            else
            {
                collection_item.ImageData = capt_thumbs[image_index];
                // When the slot also has a stored photo, the tile shows the capture slightly
                // smaller with the stored thumbnail as PrevImageData. Example: 88 becomes 78.
                // PrevImageData is what makes CreateUploadImageList offer the tile and
                // UploadingOverwriteImages report it.
                if (prev_thumbs[image_index] != null)
                {
                    collection_item.IsNew = false;
                    collection_item.Width = collection_dimen - 10;
                    collection_item.Height = collection_dimen - 10;
                    collection_item.PrevImageData = prev_thumbs[image_index];
                }
            }
            this.CollectionsGridVis = true;
            // Replacing the collection with one sorted by Index keeps tiles in slot order after
            // additions.
            this.CollectionItemSource = new ObservableCollection<PatientImageCaptureItem>(CollectionItemSource.OrderBy(x => x.Index));

            // The saved history now lives in the cache, so the working history is emptied and the
            // edit controls reset.
            ClearHistory();
        }

        /// <summary>
        /// Next becomes available only if the choice that matches the mode, a sequence or a single
        /// image, was already made.
        /// </summary>
        public void SetCaptureMode(CaptureType mode)
        {
            this.capture_mode = mode;
            if (capture_mode.Equals(CaptureType.Sequence))
            {
                this.NextOpacity = selected_capture_sequence != null ? 1 : 0.5;
            }
            else
            {
                this.NextOpacity = selected_capture_image != null ? 1 : 0.5;
            }
        }

        /// <summary>
        /// Moves to the next slot, and does nothing at the last one. Example: with 3 slots at index
        /// 2, 2 + 1 &lt; 3 fails. The index is incremented before SetupImageHistory reads it.
        /// </summary>
        public void SwipeLeft(bool fetch_preview_image = true)
        {
            if (image_index + 1 < this.CaptureCount)
            {
                SetupImageHistory(++this.image_index, fetch_preview_image);
            }
        }

        /// <summary>
        /// Moves to the previous slot, and does nothing at slot 0.
        /// </summary>
        public void SwipeRight(bool fetch_preview_image = true)
        {
            if (image_index > 0)
            {
                SetupImageHistory(--this.image_index, fetch_preview_image);
            }
        }

        /// <summary>
        /// Moves the upload preview forward, and does nothing at the last item.
        /// </summary>
        public void UploadSwipeLeft()
        {
            if (upload_prev_image_index + 1 < UploadItemSource.Count)
            {
                upload_prev_image_index += 1;
                UpdateUploadPrevImages();
            }
        }

        /// <summary>
        /// Moves the upload preview back, and does nothing at the first item.
        /// </summary>
        public void UploadSwipeRight()
        {
            if (upload_prev_image_index > 0)
            {
                upload_prev_image_index -= 1;
                UpdateUploadPrevImages();
            }
        }

        /// <summary>
        /// upload_item must be in UploadItemSource. IndexOf returns -1 otherwise, and
        /// UpdateUploadPrevImages indexes with the result.
        /// </summary>
        public void SelectUploadImage(PatientImageCaptureItem upload_item)
        {
            upload_prev_image_index = UploadItemSource.IndexOf(upload_item);
            UpdateUploadPrevImages();
        }

        /// <summary>
        /// Shows the item's name at once and clears both previews. A background task then loads the
        /// edited capture from the cache and, when the item has a stored photo, the full stored
        /// photo of the same type.
        /// </summary>
        private void UpdateUploadPrevImages()
        {
            UploadImageName = UploadItemSource[upload_prev_image_index].ImageName;
            UploadPrevImage = null;
            UploadOldPrevImage = null;
            UploadOldPrevImageVis = false;
            UploadPrevImageAiVis = true;

            Task.Run(() =>
            {
                // The key is built when the task runs, from the selected timepoint and
                // UploadImageName as they are then.
                string cache_key = $"PatientImageCapture{this.patient_id}{this.selected_timepoint.Id}{this.UploadImageName}";
                CaptureImageInfo img_info = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, cache_key);
                if (img_info != null && img_info.ImageData != null && img_info.ImageData.Length > 0)
                {
                    if (!string.IsNullOrEmpty(img_info.EditHistory))
                    {
                        var hist = JsonConvert.DeserializeObject<IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>>(img_info.EditHistory);
                        img_info.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(img_info.ImageData, hist);
                    }
                    UploadPrevImage = DependencyService.Get<IImageEditing>().DownSample(img_info.ImageData, screen_width, screen_height);
                    // The indicator is cleared only when cached data was found.
                    UploadPrevImageAiVis = false;
                }

                if (UploadItemSource[upload_prev_image_index].PrevImageData != null)
                {
                    UploadOldPrevImageVis = true;

                    // The stored photo is found by mapping the image name to its descriptor's type
                    // code and taking the first stored image of that type.
                    int image_type = Int32.Parse(images.First(x => x.Name.Equals(UploadImageName)).ImageTypeCode);
                    IPatientTimepointImage img = existing_tp.Images.First(x => x.ImageInfo.ImageType.Equals(image_type));
                    UploadOldPrevImage = ImageDataFactory.GetImage(Program.GetOcean(), img.ImageInfo, screen_width, screen_height, Program.GetOceanCache()); 
                }
            });
        }

        /// <summary>
        /// Jumps straight to a tile's slot, loads its preview, and raises ShowImagePreview.
        /// </summary>
        public void SelectItemInCollection(int index)
        {
            image_index = index;
            SetupImageHistory(image_index, true);
            OnShowImagePreview();
        }
        #region Start Image Capture
        /// <summary>
        /// Resets vars to capture a new timepoint.
        /// </summary>
        public void ResetImageCaptureVars()
        {
            // Both lists get CaptureCount null entries so slots can be set by index. Sequence mode
            // needs selected_capture_sequence set. Example: a sequence with 4 names gives 4 null
            // slots in each list.
            this.prev_thumbs = new List<byte[]>();
            this.capt_thumbs = new List<byte[]>();
            this.CollectionItemSource.Clear();
            this.CollectionsGridVis = false;
            // The collections button is shown only in sequence mode, which has more than one slot
            // to browse.
            this.CollectionsOpacity = capture_mode.Equals(CaptureType.Sequence) ? 1 : 0;
            this.SaveOpacity = 0.5;
            this.CaptureCount = capture_mode.Equals(CaptureType.Sequence) ? selected_capture_sequence.ImageItems.Count : 1;
            for (int i = 0; i < CaptureCount; i++)
            {
                this.prev_thumbs.Add(null);
                this.capt_thumbs.Add(null);
            }
        }

        /// <summary>
        /// Runs once a capture session is obtained. Slots are reset before slot 0's history is set
        /// up, and sequence_image_types is rebuilt before stored photos are fetched, since
        /// GetTimepointImagesCallBack filters and maps by it.
        /// </summary>
        private void SetupImageCapture()
        {
            ResetImageCaptureVars();
            this.image_index = 0;
            // Nothing has been captured yet, so only the name and history are set up and no
            // preview is loaded.
            SetupImageHistory(image_index, false);

            if (capture_mode.Equals(CaptureType.Sequence))
            {
                sequence_image_types.Clear();
                foreach (int img_desc_id in selected_sequence.ImageTypes)
                {
                    // The same plus-one mapping as in GetSequenceListCallBack. Each descriptor's
                    // type code is parsed to an int.
                    ImageDescriptor temp_img = images.Find(x => x.ID.Equals((img_desc_id + 1)));
                    if (temp_img != null)
                        sequence_image_types.Add(Int32.Parse(temp_img.ImageTypeCode));
                }
            }

            // A timepoint created by AddTimePointCallback is not in timepoints, so it takes the
            // path with no stored photos.
            existing_tp = timepoints.Where(x => x.ID.Equals(selected_timepoint.Id)).FirstOrDefault();
            if (existing_tp == null || string.IsNullOrEmpty(existing_tp.ID))
            {
                GetTimepointImagesCallBack(null);
            }
            else
            {
                IsContentBusy = true;
                ContentIndicatorMessage = Strings.ai_loading;
                ImageDataFactory.GetImageInfo3ByTimepointAsync(Program.GetOcean(), existing_tp.ID, GetTimepointImagesCallBack);
            }
        }

        /// <summary>
        /// Narrows existing_tp.Images to the image types this capture can replace, then loads the
        /// stored photo for slot 0. The other thumbnails follow on a worker thread.
        /// </summary>
        private void GetTimepointImagesCallBack(IOceanAsyncResult<List<IPatientTimepointImage>> ar)
        {
            // A missing result is treated the same as an empty one.
            if (ar != null && ar.Result != null && ar.Result.Count > 0 && existing_tp != null)
            {
                if (capture_mode.Equals(CaptureType.Sequence))
                {
                    // Only stored photos whose type belongs to the sequence are kept. Their order
                    // in the list is the server's order, not the slot order.
                    existing_tp.Images = ar.Result.Where(x => sequence_image_types.Contains(x.ImageInfo.ImageType)).ToList();
                    if (existing_tp.Images != null && existing_tp.Images.Count > 0)
                    {
                        // Finds the stored photo for slot 0. Without one, slot 0 stays empty and
                        // the thumbnails of the other slots are loaded straight away.
                        IPatientTimepointImage tnImg = existing_tp.Images.FirstOrDefault(x => sequence_image_types.IndexOf(x.ImageInfo.ImageType) == 0);
                        if (existing_tp.Images.Contains(tnImg))
                        {
                            initial_prev_tn_load_index = existing_tp.Images.IndexOf(tnImg);
                            ImageDataFactory.GetImageAsync(Program.GetOcean(), existing_tp.Images[initial_prev_tn_load_index].ImageInfo, screen_width, screen_height, false, true, Program.GetOceanCache(), InitialThumbImageLoaded, null);
                        }
                        else
                        {
                            this.IsContentBusy = false;
                            OnLoadedTPImages();
                            global::MineVik.Utility.ThreadPool.QueueUserWorkItem(GetExistingTimepointThumbnails);
                        }
                    }
                    else
                    {
                        this.IsContentBusy = false;
                        OnLoadedTPImages();
                    }
                }
                else
                {
                    // Single mode keeps stored photos of the chosen descriptor's type only.
                    int image_type = Int32.Parse(images.FirstOrDefault(x => x.ID == Int32.Parse(selected_capture_image.Id)).ImageTypeCode);
                    existing_tp.Images = ar.Result.Where(x => x.ImageInfo.ImageType.Equals(image_type)).ToList();
                    if (existing_tp.Images != null && existing_tp.Images.Count > 0)
                    {
                        // In single-photo mode the first stored photo of the type is loaded.
                        initial_prev_tn_load_index = 0;
                        ImageDataFactory.GetImageAsync(Program.GetOcean(), existing_tp.Images[initial_prev_tn_load_index].ImageInfo, screen_width, screen_height, false, true, Program.GetOceanCache(), InitialThumbImageLoaded, null);
                    }
                    else
                    {
                        this.IsContentBusy = false;
                        OnLoadedTPImages();
                    }
                }
            }
            else
            {
                this.IsContentBusy = false;
                OnLoadedTPImages();
            }
        }

        /// <summary>
        /// Fills slot 0 from the loaded photo: preview, thumbnail, tile, and the thumbnail stored
        /// back on its existing_tp entry. Any exception goes to the shared handler.
        /// </summary>
        private void InitialThumbImageLoaded(IOceanAsyncResult<byte[]> ar)
        {
            try
            {
                if (ar != null && ar.Result != null && ar.Result.Length > 0)
                {
                    this.PrevImage = ar.Result;
                    prev_thumbs[0] = DependencyService.Get<IImageEditing>().DownSample(PrevImage, thumb_dimen, thumb_dimen);
                    // The same thumbnail is assigned to PrevImageThumbnail and to the stored
                    // image's ThumbImage.
                    PrevImageThumbnail = existing_tp.Images[initial_prev_tn_load_index].ThumbImage = prev_thumbs[0];
                    string image_name = string.Empty;
                    if (capture_mode.Equals(CaptureType.Sequence))
                    {
                        image_name = selected_capture_sequence.ImageItems[0];
                    }
                    else
                    {
                        image_name = selected_capture_image.Title;
                    }
                    CollectionItemSource.Add(new PatientImageCaptureItem
                    {
                        ImageName = image_name,
                        ImageData = prev_thumbs[0],
                        Width = collection_dimen,
                        Height = collection_dimen,
                        Index = 0
                    });
                    this.CollectionsGridVis = true;
                }
                // Cleared even when the load returned nothing, so the view leaves its busy state.
                this.IsContentBusy = false;
                OnLoadedTPImages();

                // Other thumbnails are fetched only when more stored photos exist beyond the one
                // just loaded.
                if (existing_tp.Images.Count > 1)
                {
                    global::MineVik.Utility.ThreadPool.QueueUserWorkItem(GetExistingTimepointThumbnails);
                }
            }
            catch (Exception ex)
            {
                global::MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Runs on a worker thread. GetImages is called on all stored photos with the thumbnail
        /// size, and each photo that then has a ThumbImage and maps to a later slot gets a tile.
        /// Example: sequence types [A, B, C] with a stored B gives slot 1.
        /// </summary>
        private void GetExistingTimepointThumbnails()
        {
            try
            {
                ImageDataFactory.GetImages(Program.GetOcean(), this.patient_id, existing_tp.Images, thumb_dimen, thumb_dimen, false, true, Program.GetOceanCache(), null);
                foreach (IPatientTimepointImage img in existing_tp.Images)
                {
                    int seq_num = sequence_image_types.IndexOf(img.ImageInfo.ImageType);
                    // Slot 0 is skipped because InitialThumbImageLoaded has already added it. A
                    // type outside the sequence gives -1 and is also left out, as is every
                    // photo in single-photo mode, which has only slot 0.
                    if (img.ThumbImage != null && seq_num > 0 && capture_mode.Equals(CaptureType.Sequence))
                    {
                        prev_thumbs[seq_num] = img.ThumbImage;
                        CollectionItemSource.Add(new PatientImageCaptureItem
                        {
                            ImageName = selected_capture_sequence.ImageItems[seq_num],
                            ImageData = prev_thumbs[seq_num],
                            Width = collection_dimen,
                            Height = collection_dimen,
                            Index = seq_num
                        });
                    }
                    // The grid stays visible once any tile exists.
                    CollectionsGridVis = CollectionItemSource.Count > 0 ? true : false;
                }
                // Tiles were appended in stored order, so the collection is replaced with one
                // sorted by slot.
                this.CollectionItemSource = new ObservableCollection<PatientImageCaptureItem>(CollectionItemSource.OrderBy(x => x.Index));
            }
            catch (Exception ex)
            {
                global::MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Starts a fresh edit history for a photo: neutral adjustments and one Backup step holding
        /// the white background. The index starts at 1, and UndoHistory dims undo when it returns
        /// to 1.
        /// </summary>
        public void SetupImageHistory()
        {
            this.BgColor = "#FFFFFF";
            this.UndoOpacity = 0;
            this.RedoOpacity = 0;
            this.Rotation = 0;
            this.RotationOffset = 0;
            this.Brightness = 0;
            this.Contrast = 1;
            this.Hue = 0;
            this.Saturation = 1;

            current_temp_history = new IndexedDictionary<ImageFilter, string>();
            current_temp_history.Add(ImageFilter.BgColor, BgColor);
            this.current_image_temp_history_master = new IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>();
            this.current_image_temp_history_master.Add(HistoryType.Backup, current_temp_history);
            this.current_image_temp_history_index = 1;
            this.current_image_temp_history_render = current_image_temp_history_master;

            // With no Render step yet, the fields fall back to their neutral values and the
            // bindings are notified.
            RestoreBackupAdjustments();
        }
        #endregion Start Image Capture

        #region Previews
        /// <summary>
        /// Loads the cached capture of the upload item shown and resumes its saved history with
        /// every step applied. Undo is offered only when the history holds more than its base step.
        /// EditHistory must be present in the cache entry.
        /// </summary>
        public void SetupUploadImagEditPage()
        {
            string cache_key = $"PatientImageCapture{this.patient_id}{this.selected_timepoint.Id}{this.UploadImageName}";
            CaptureImageInfo img_info = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, cache_key);
            this.UploadEditImage = DependencyService.Get<IImageEditing>().DownSample(img_info.ImageData, screen_width, screen_height);

            var cache_hist = JsonConvert.DeserializeObject<IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>>(img_info.EditHistory);
            if (cache_hist.Count > 1)
            {
                this.UndoOpacity = 1;
                this.RedoOpacity = 0.5;
            }
            else
            {
                this.UndoOpacity = 0;
                this.RedoOpacity = 0;
            }

            this.current_image_temp_history_master = cache_hist;
            // All saved steps count as applied, so there is nothing to redo.
            this.current_image_temp_history_index = cache_hist.Count;
            this.current_image_temp_history_render = current_image_temp_history_master;
            this.Rotation = 0;
            this.RotationOffset = 0;
            RestoreBackupAdjustments();
        }

        /// <summary>
        /// Writes the current history into the cached entry, leaving the image bytes unchanged. It
        /// then rebuilds the upload preview from UploadEditImage and refreshes the slot's thumbnail
        /// and tile, and the capture preview when that slot is the one shown there.
        /// </summary>
        public void UpdateUploadImage()
        {
            string cache_key = $"PatientImageCapture{this.patient_id}{this.selected_timepoint.Id}{this.UploadImageName}";
            CaptureImageInfo img_info = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, cache_key);
            img_info.EditHistory = JsonConvert.SerializeObject(CurrentHistory);
            Program.GetOceanCache().SetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, cache_key, img_info);

            this.UploadPrevImage = DependencyService.Get<IImageEditing>().ApplyAdjustments(this.UploadEditImage, CurrentHistory);

            int index = 0;
            if (capture_mode.Equals(CaptureType.Sequence))
            {
                // In sequence mode the slot is found from the item's name in ImageItems.
                index = selected_capture_sequence.ImageItems.IndexOf(UploadImageName);

                capt_thumbs[index] = DependencyService.Get<IImageEditing>().DownSample(UploadPrevImage, thumb_dimen, thumb_dimen);
                // The capture preview is refreshed only when the edited item is the slot currently
                // open in capture.
                if (UploadItemSource[upload_prev_image_index].ImageName.Equals(selected_capture_sequence.ImageItems[image_index]))
                {
                    PrevImage = DependencyService.Get<IImageEditing>().DownSample(UploadPrevImage, screen_width, screen_height);
                    PrevImageThumbnail = capt_thumbs[image_index];
                }
            }
            else
            {
                // Single mode has one slot, so slot 0 and the capture preview are always
                // refreshed.
                PrevImage = DependencyService.Get<IImageEditing>().DownSample(UploadPrevImage, screen_width, screen_height);
                capt_thumbs[index] = DependencyService.Get<IImageEditing>().DownSample(UploadPrevImage, thumb_dimen, thumb_dimen);
                PrevImageThumbnail = capt_thumbs[index];
            }
            PatientImageCaptureItem collection_item = CollectionItemSource.FirstOrDefault(x => x.Index.Equals(index));
            if (collection_item != null)
            {
                collection_item.ImageData = capt_thumbs[index];
            }

            // The edits are saved in the cache, so the working history is emptied.
            ClearHistory();
        }

        /// <summary>
        /// Shows the slot's name and its best thumbnail, a new capture before a stored photo. The
        /// shown callers pass image_index as index. load_images decides whether LoadPreviewImage
        /// runs as well.
        /// </summary>
        public void SetupImageHistory(int index, bool load_images)
        {
            PrevImageThumbnail = null;

            if (capture_mode.Equals(CaptureType.Sequence))
            {
                ImageName = selected_capture_sequence.ImageItems[index];
            }
            else
            {
                ImageName = selected_capture_image.Title;
            }

            if (capt_thumbs[image_index] != null)
            {
                PrevImageThumbnail = capt_thumbs[image_index];
            }
            else if (prev_thumbs[image_index] != null)
            {
                PrevImageThumbnail = prev_thumbs[image_index];
            }

            if (load_images)
                LoadPreviewImage();
        }

        /// <summary>
        /// Loads preview image using image index...
        /// </summary>
        public void LoadPreviewImage()
        {
            this.Rotation = 0;
            this.RotationOffset = 0;
            PrevImage = null;
            OldPrevImage = null;
            OldPrevImageVis = false;
            NoImageCapVis = false;
            PrevImageAiVis = true;

            if (capt_thumbs[image_index] != null)
            {
                global::MineVik.Utility.ThreadPool.QueueUserWorkItem(() =>
                {
                    // Same key form as SaveImage, so the entry saved for this slot is found.
                    string cache_key = $"PatientImageCapture{this.patient_id}{this.selected_timepoint.Id}";
                    if (capture_mode.Equals(CaptureType.Sequence))
                    {
                        cache_key += this.selected_capture_sequence.ImageItems[this.image_index];
                    }
                    else
                    {
                        cache_key += this.selected_capture_image.Title;
                    }
                    CaptureImageInfo img_info = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, cache_key);
                    if (img_info != null && img_info.ImageData != null && img_info.ImageData.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(img_info.EditHistory))
                        {
                            var hist = JsonConvert.DeserializeObject<IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>>(img_info.EditHistory);
                            img_info.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(img_info.ImageData, hist);
                        }
                        this.PrevImage = DependencyService.Get<IImageEditing>().DownSample(img_info.ImageData, screen_width, screen_height);
                        this.PrevImageAiVis = false;
                    }

                    if (prev_thumbs[this.image_index] != null)
                    {
                        this.OldPrevImageVis = true;
                        IImageInfo2 img_info2 = null;
                        if (capture_mode.Equals(CaptureType.Sequence))
                        {
                            // In sequence mode the stored photo is the first whose type maps to
                            // the current slot. Single mode takes the first stored photo of the
                            // chosen type.
                            img_info2 = existing_tp.Images.First(y => sequence_image_types.IndexOf(y.ImageInfo.ImageType) == this.image_index).ImageInfo;
                        }
                        else
                        {
                            img_info2 = existing_tp.Images[0].ImageInfo;
                        }
                        OldPrevImage = ImageDataFactory.GetImage(Program.GetOcean(), img_info2, screen_width, screen_height, Program.GetOceanCache());
                    }
                });
            }
            else if (prev_thumbs[this.image_index] != null)
            {
                // The stored photo is picked by the same rules as in the worker-thread branch.
                IImageInfo2 img_info = null;
                if (capture_mode.Equals(CaptureType.Sequence))
                {
                    img_info = existing_tp.Images.First(y => sequence_image_types.IndexOf(y.ImageInfo.ImageType) == image_index).ImageInfo;
                }
                else
                {
                    img_info = existing_tp.Images[0].ImageInfo;
                }
                ImageDataFactory.GetImageAsync(Program.GetOcean(), img_info, screen_width, screen_height, Program.GetOceanCache(), PrevImageLoaded, null);
            }
            else
            {
                this.NoImageCapVis = true;
                this.PrevImageAiVis = false;
            }
        }

        /// <summary>
        /// Stores a loaded image as OldPrevImage. An empty or failed result leaves it unchanged.
        /// </summary>
        private void OldPrevImageLoaded(IOceanAsyncResult<byte[]> ar)
        {
            if (ar != null && ar.Result != null && ar.Result.Length > 0)
            {
                this.OldPrevImage = ar.Result;
            }
        }

        /// <summary>
        /// The indicator is cleared even when the load failed, so the preview does not stay in the
        /// loading state.
        /// </summary>
        private void PrevImageLoaded(IOceanAsyncResult<byte[]> ar)
        {
            if (ar != null && ar.Result != null && ar.Result.Length > 0)
            {
                this.PrevImage = ar.Result;
            }
            this.PrevImageAiVis = false;
        }
        #endregion

        #region Timepoint    
        /// <summary>
        /// Generates the timepoint options.
        /// </summary>
        private void GenerateTimepointOptions(string tp_id = "")
        {
            // The list is rebuilt from timepoints. With none, it stays empty and nothing is
            // selected.
            TimepointItemSource.Clear();
            if (timepoints == null || timepoints.Count.Equals(0))
                return;
            if (timepoints.Count > 0)
            {
                TpListVis = true;
                foreach (ITimepoint tp in timepoints)
                {
                    // Dates use the app locale's short date pattern. Each item starts unselected,
                    // and one is selected below.
                    SelectableTimepointItem temp = new SelectableTimepointItem()
                    {
                        Title = tp.Description,
                        Id = tp.ID,
                        Date = tp.DateTime.ToString(App.Locale.DateTimeFormat.ShortDatePattern),
                        IsSelected = false
                    };
                    TimepointItemSource.Add(temp);
                }
                // The visit matching tp_id is selected; without a match the last visit in the
                // list is selected by default.
                selected_timepoint = TimepointItemSource.FirstOrDefault(x => x.Id == tp_id) ?? TimepointItemSource[TimepointItemSource.Count - 1];
                selected_timepoint.IsSelected = true;
            }
        }

        /// <summary>
        /// Only the date part of date is sent. The busy indicator stays on until
        /// AddTimePointCallback runs.
        /// </summary>
        public void AddTimepoint(string title, DateTime date)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_saving;
            ImageDataFactory.AddTimePointAsync(Program.GetOcean(), patient_id, title, date.Date, AddTimePointCallback);
        }

        /// <summary>
        /// On success the new timepoint becomes the only selected item, its name and date are
        /// shown, and Next becomes available. Other listeners receive its id through
        /// "ReloadTimepoints". On failure only the event and the busy state change.
        /// </summary>
        private void AddTimePointCallback(IOceanAsyncResult<PatientTimepoint> result)
        {
            if (result != null && result.Result != null)
            {
                if (timepoint_item_source != null && timepoint_item_source.Count > 0)
                {
                    foreach (SelectableTimepointItem item in timepoint_item_source)
                    {
                        item.IsSelected = false;
                    }
                }
                PatientTimepoint temp = result.Result;
                var new_tp = new SelectableTimepointItem()
                {
                    Title = temp.TpDescription,
                    Id = temp.TpId.ToString("B"),
                    Date = temp.TpDateTime.GetValueOrDefault().ToString(App.Locale.DateTimeFormat.ShortDatePattern),
                    IsSelected = true
                };
                TimepointItemSource.Add(new_tp);
                selected_timepoint = new_tp;
                TimepointName = selected_timepoint.Title;
                TimepointDate = selected_timepoint.Date;
                TpListVis = true;
                NextOpacity = 1;
                OnTimepointAdded(true);

                IsContentBusy = false;
                MessagingCenter.Send(string.Empty, "ReloadTimepoints", temp.TpId.ToString("B"));
            }
            else
            {
                OnTimepointAdded(false);
                IsContentBusy = false;
            }
        }
        #endregion

        #region Upload
        /// <summary>
        /// Entry to a capture. A session must be obtained before SetupImageCapture runs, and
        /// GetInitialDICaptureSessionCallback makes that call.
        /// </summary>
        public void GetDICaptureSession()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_grabbing_capture_license;
            SecurityDataFactory.GetDICaptureSessionAsync(Program.GetOcean(), null, GetInitialDICaptureSessionCallback);
        }

        /// <summary>
        /// A session counts only when its ExpirationDate is not a null date. Then a 90-second
        /// renewal timer starts and capture setup begins. Any other result clears the busy state
        /// and raises NoAvailableLicenses.
        /// </summary>
        private void GetInitialDICaptureSessionCallback(IOceanAsyncResult<Session> ar)
        {
            if (ar != null && ar.Result != null)
            {
                this.capture_license_session = ar.Result;
                if (!global::MineVik.Utility.NullHelpers.IsNullDate(this.capture_license_session.ExpirationDate))
                {
                    // The callback asks for the same session again by id and hands the reply to
                    // GetDICaptureSessionCallback.
                    KeepSessionAliveTimer = new Timer(TimeSpan.FromSeconds(90), () =>
                    {
                        SecurityDataFactory.GetDICaptureSessionAsync(Program.GetOcean(), this.capture_license_session.SessionId, GetDICaptureSessionCallback);
                    });
                    KeepSessionAliveTimer.Start();
                    SetupImageCapture();

                    return;
                }
            }
            this.IsContentBusy = false;
            OnNoAvailableLicenses();
        }

        /// <summary>
        /// Handles a renewal. A valid session replaces the stored one, and a new 90-second timer is
        /// created for the next renewal. The check inside the timer skips the request once the
        /// session has been cleared.
        /// </summary>
        private void GetDICaptureSessionCallback(IOceanAsyncResult<Session> ar)
        {
            if (ar != null && ar.Result != null)
            {
                this.capture_license_session = ar.Result;
                if (!global::MineVik.Utility.NullHelpers.IsNullDate(this.capture_license_session.ExpirationDate))
                {
                    KeepSessionAliveTimer = new Timer(TimeSpan.FromSeconds(90), () =>
                    {
                        if (capture_license_session != null && !string.IsNullOrEmpty(capture_license_session.SessionId))
                        {
                            SecurityDataFactory.GetDICaptureSessionAsync(Program.GetOcean(), this.capture_license_session.SessionId, GetDICaptureSessionCallback);
                        }
                    });
                    KeepSessionAliveTimer.Start();
                }
            }
        }

        /// <summary>
        /// Does nothing without a held session id. The reply clears the session and stops the
        /// timer.
        /// </summary>
        public void ReleaseDICaptureSession()
        {
            if (capture_license_session != null && !string.IsNullOrEmpty(capture_license_session.SessionId))
            {
                SecurityDataFactory.ReleaseDICaptureSessionAsync(Program.GetOcean(), this.capture_license_session.SessionId, OnReleaseDICaptureSession);
            }
        }

        /// <summary>
        /// Any reply, whatever its bool result, clears the session and stops the current timer.
        /// </summary>
        private void OnReleaseDICaptureSession(IOceanAsyncResult<bool> ar)
        {
            if (ar != null)
            {
                this.capture_license_session = null;
                if (KeepSessionAliveTimer != null)
                {
                    KeepSessionAliveTimer.Stop();
                }
            }
        }

        /// <summary>
        /// A tile qualifies when it holds a new capture: IsNew for a slot that had no tile, or
        /// PrevImageData for a capture made over a stored photo. Tiles that only show a stored
        /// photo have neither and are left out. Each added item starts selected.
        /// </summary>
        public void CreateUploadImageList()
        {
            UploadItemSource.Clear();
            foreach (PatientImageCaptureItem item in CollectionItemSource)
            {
                if ((item.PrevImageData != null && item.PrevImageData.Length > 0) || item.IsNew)
                {
                    item.IsSelected = true;
                    UploadItemSource.Add(item);
                }
            }
        }

        /// <summary>
        /// UploadingImagesCount counts the selected items. UploadingOverwriteImages is true when
        /// any selected item would replace a stored photo.
        /// </summary>
        public int UploadingImagesCount => UploadItemSource.Where(x => x.IsSelected).Count();
        public bool UploadingOverwriteImages => UploadItemSource.Any(x => x.PrevImageData != null && x.PrevImageData.Length > 0 && x.IsSelected);

        /// <summary>
        /// A held session is released first, and the upload starts in the release callback. Without
        /// a session the upload starts at once.
        /// </summary>
        public void UploadCapturedImages()
        {
            if (capture_license_session != null && !string.IsNullOrEmpty(capture_license_session.SessionId))
            {
                IsContentBusy = true;
                ContentIndicatorMessage = Strings.ai_releasing_capture_license;
                SecurityDataFactory.ReleaseDICaptureSessionAsync(Program.GetOcean(), this.capture_license_session.SessionId, OnUploadCaptureImagesReleaseDICaptureSession);
            }
            else
            {
                StartUploading();
            }
        }

        /// <summary>
        /// The upload starts even if ar is null. Only the clearing of the session depends on a
        /// reply.
        /// </summary>
        private void OnUploadCaptureImagesReleaseDICaptureSession(IOceanAsyncResult<bool> ar)
        {
            if (ar != null)
            {
                this.capture_license_session = null;
                if (KeepSessionAliveTimer != null)
                {
                    KeepSessionAliveTimer.Stop();
                }
            }
            StartUploading();
        }

        /// <summary>
        /// For each selected item it builds an upload entry with the cache key and type code, and a
        /// timepoint image whose thumbnail comes from the cached capture with edits replayed. It
        /// merges those thumbnails into the timepoint's capture data, notifies listeners, and
        /// starts the uploader on the main thread.
        /// </summary>
        private void StartUploading()
        {
            finalized_upload_item_source = UploadItemSource.Where(x => x.IsSelected).ToList();

            // Both ids are parsed as Guids and joined in braced form. Example: two Guids g1 and g2
            // give "{g1}{g2}".
            string tp_id_str = Guid.Parse(this.patient_id).ToString("B") + Guid.Parse(selected_timepoint.Id).ToString("B");

            List<PatientImageUploadItem> upload_list = new List<PatientImageUploadItem>();
            List<IPatientTimepointImage> patient_tp_image_list = new List<IPatientTimepointImage>();
            double display_page_width = App.PageWidth;
            double display_page_height = App.PageHeight;
            // Thumbnails for the cache are 27% of the shorter page side, the same size as the
            // capture thumbnails.
            int save_dimen = 0;
            if (display_page_width < display_page_height)
            {
                save_dimen = (int)(display_page_width * 0.27);
            }
            else
            {
                save_dimen = (int)(display_page_height * 0.27);
            }
            foreach (PatientImageCaptureItem item in finalized_upload_item_source)
            {
                string temp_key = $"PatientImageCapture{this.patient_id}{this.selected_timepoint.Id}{item.ImageName}";
                string new_img_type = string.Empty;
                if (capture_mode.Equals(CaptureType.Sequence))
                {
                    // The item's slot Index picks the sequence type, plus one to match the
                    // descriptor ID.
                    new_img_type = images.Where(x => x.ID.Equals((selected_sequence.ImageTypes[item.Index] + 1))).FirstOrDefault().ImageTypeCode;
                }
                else
                {
                    new_img_type = images.Where(x => x.ID.Equals(Int32.Parse(selected_capture_image.Id))).FirstOrDefault().ImageTypeCode;
                }

                upload_list.Add(new PatientImageUploadItem
                {
                    ImageTypeCode = new_img_type,
                    CacheName = temp_key
                });

                IPatientTimepointImage patient_tpimg = DataModelFactory.GetPatientTimepointImage();
                IImageInfo2 new_img_info = DataModelFactory.GetImageInfo2();
                new_img_info.ImageType = Int32.Parse(new_img_type);
                CaptureImageInfo img_info = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, temp_key);
                // Without cached data the item is still uploaded and listed, but without a
                // thumbnail.
                if (img_info != null && img_info.ImageData != null && img_info.ImageData.Length > 0)
                {
                    byte[] small_img;

                    if (!string.IsNullOrEmpty(img_info.EditHistory))
                    {
                        var hist = JsonConvert.DeserializeObject<IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>>>(img_info.EditHistory);
                        img_info.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(img_info.ImageData, hist);
                    }
                    small_img = DependencyService.Get<IImageEditing>().DownSample(img_info.ImageData, save_dimen, save_dimen);
                    patient_tpimg.ThumbImage = small_img;
                }

                patient_tpimg.ImageInfo = new_img_info;
                patient_tpimg.Width = save_dimen;
                patient_tpimg.Height = save_dimen;
                patient_tp_image_list.Add(patient_tpimg);
            }

            /// updates image capture data for a specific timepoint
            List<PatientImageCaptureImage> item_source = Program.GetOceanCache().GetPatientImageCaptureData<List<PatientImageCaptureImage>>(tp_id_str);
            /// if the item source doesn't previously exist in the cache, we need to create a new one
            if (item_source == null)
            {
                item_source = new List<PatientImageCaptureImage>();
            }
            // Entries are matched by image type, so a new capture replaces that type's thumbnail
            // instead of adding a second entry.
            foreach (IPatientTimepointImage pti in patient_tp_image_list)
            {
                PatientImageCaptureImage backup_img = item_source.FirstOrDefault(x => x.ImageType.Equals(pti.ImageInfo.ImageType));
                /// if the item exists, update it
                if (backup_img != null)
                {
                    backup_img.ThumbImage = pti.ThumbImage;
                }
                /// else add a new one to the list
                else
                {
                    item_source.Add(new PatientImageCaptureImage
                    {
                        ThumbImage = pti.ThumbImage,
                        TimepointCode = pti.ImageInfo.TimepointCode,
                        ImageType = pti.ImageInfo.ImageType,
                        Width = pti.Width,
                        Height = pti.Height
                    });
                }
            }
            // The merged list is written back under the same key it was read from.
            Program.GetOceanCache().SetPatientImageCaptureData<List<PatientImageCaptureImage>>(tp_id_str, item_source);

            MessagingCenter.Send(string.Empty, "ReloadTimepointImages", selected_timepoint.Id);
            OnImagesUploaded(selected_timepoint.Id);

            // The uploader is started on the main thread. Event handlers above have already run by
            // then.
            Device.BeginInvokeOnMainThread(() =>
            {
                bool sendNotifications = false;
                // The notification preference comes from an app setting on Android and from the
                // push-notification service on other platforms.
                if (Device.RuntimePlatform.Equals("Android"))
                    sendNotifications = DependencyService.Get<IAppSettings>().GetSetting<bool>("PushNotificationsEnabled");
                else
                    sendNotifications = DependencyService.Get<IPushNotifications>().Enabled();
                PatientImageCaptureUploader.Run(this.patient_id, selected_timepoint.Id, upload_list, patient_tp_image_list, sendNotifications);
            });
        }
        #endregion

        /// <summary>
        /// Marks only the item whose Id matches as selected, stores the choice and shows its name.
        /// It then enables Next and raises CaptureSequenceSelected.
        /// </summary>
        public void SelectTimepoint(SelectableTimepointItem timepoint)
        {
            foreach (SelectableTimepointItem tpitem in TimepointItemSource)
            {
                tpitem.IsSelected = timepoint.Id.Equals(tpitem.Id) ? true : false;
            }
            selected_timepoint = timepoint;
            TimepointName = selected_timepoint.Title;
            NextOpacity = 1;
            OnCaptureSequenceSelected();
        }

        /// <summary>
        /// Marks only the matching item and finds its data object by parsing the Id. The ID is
        /// cached under ImageCaptureSequenceID so GetSequenceListCallBack preselects it next time.
        /// </summary>
        public void SelectSequence(SelectableSequenceItem sequence)
        {
            foreach (SelectableSequenceItem seqitem in CaptureSequenceItems)
            {
                seqitem.IsSelected = sequence.Id.Equals(seqitem.Id) ? true : false;
            }
            selected_capture_sequence = sequence;
            selected_sequence = sequences.Find(x => x.ID.Equals(int.Parse(selected_capture_sequence.Id)));
            Program.GetOceanCache().SetData<int>(CacheScope.Server, "ImageCaptureSequenceID", selected_sequence.ID);
            SequenceName = selected_capture_sequence.Title;
            NextOpacity = 1;
        }

        /// <summary>
        /// Marks only the matching image and makes its Title the shown name.
        /// </summary>
        public void SelectSingleImage(SelectableIdItem image)
        {
            foreach (SelectableIdItem imgitem in CaptureImageItems)
            {
                imgitem.IsSelected = image.Id.Equals(imgitem.Id) ? true : false;
            }
            selected_capture_image = image;
            ImageName = selected_capture_image.Title;
            NextOpacity = 1;
        }

        #region Photo Edit       
        /// <summary>
        /// Empties both history lists in place and sets the index to 0. When the two names refer to
        /// one object, the second Clear finds it already empty.
        /// </summary>
        public void ClearHistory()
        {
            this.current_image_temp_history_index = 0;
            if (this.current_image_temp_history_master != null)
                this.current_image_temp_history_master.Clear();
            if (this.current_image_temp_history_render != null)
                this.current_image_temp_history_render.Clear();
            this.Rotation = 0;
            this.RotationOffset = 0;
            this.UndoOpacity = 0;
            this.RedoOpacity = 0;
            this.BgColor = "#FFFFFF";
            this.Crop = string.Empty;
        }

        /// <summary>
        /// Opens a new step. Undo_Crop and Undo_Rotate add a placeholder. Render copies the last
        /// Render step's values so adjustments build on the previous ones. Final adds the Rotation
        /// and Crop entries that ConfirmEdit writes into.
        /// </summary>
        public void AddHistory(HistoryType type)
        {
            current_temp_history = new IndexedDictionary<ImageFilter, string>();
            switch (type)
            {
                case HistoryType.Undo_Crop:
                    current_temp_history.Add(ImageFilter.CropStart, string.Empty);
                    this.UndoOpacity = 1;
                    this.RedoOpacity = 0.5;
                    break;

                case HistoryType.Undo_Rotate:
                    current_temp_history.Add(ImageFilter.Rotate, string.Empty);
                    this.UndoOpacity = 1;
                    this.RedoOpacity = 0.5;
                    break;

                case HistoryType.Render:
                    IndexedDictionary<ImageFilter, string> last_render = current_image_temp_history_render.FindLast(HistoryType.Render);
                    if (last_render != null && last_render.Count > 0)
                    {
                        foreach (KeyValue<ImageFilter, string> kvp in last_render)
                        {
                            current_temp_history.Add(kvp.Key, kvp.Value);
                        }
                    }
                    break;

                case HistoryType.Final:
                    current_temp_history.Add(ImageFilter.Rotation, string.Empty);
                    current_temp_history.Add(ImageFilter.Crop, string.Empty);
                    break;
            }

            // When nothing is undone, the step is appended to master and render follows master.
            // Example: 2 steps and index 2 gives 3 steps and index 3.
            if (current_image_temp_history_master.Count == current_image_temp_history_index)
            {
                current_image_temp_history_master.Add(type, current_temp_history);
                this.current_image_temp_history_render = current_image_temp_history_master;
            }
            else
            {
                // After an undo, render becomes the applied prefix plus the new step. Undo_Crop
                // and Undo_Rotate make that the new master at once, dropping the undone steps.
                // Other types leave master until ConfirmEdit. Example: 4 steps at index 2 gives
                // render of 3 steps.
                current_image_temp_history_render = current_image_temp_history_master.GetRange(0, current_image_temp_history_index);
                current_image_temp_history_render.Add(type, current_temp_history);
                /// Determines for Undo Crop and Undo Rotate changes.
                if (type.Equals(HistoryType.Undo_Crop) || type.Equals(HistoryType.Undo_Rotate))
                {
                    this.current_image_temp_history_master = current_image_temp_history_render;
                    UndoOpacity = 1;
                    RedoOpacity = 0.5;
                }
            }
            current_image_temp_history_index++;
        }

        /// <summary>
        /// Removes the step AddHistory opened. When master and render end with an equal entry, the
        /// step came from the append path and is removed from master. Otherwise it is removed only
        /// from render. The adjustments and background are then read back from what remains.
        /// </summary>
        public void CancelEdit()
        {
            current_image_temp_history_index--;

            if (current_image_temp_history_master[current_image_temp_history_master.Count - 1] == current_image_temp_history_render[current_image_temp_history_render.Count - 1])
            {
                current_image_temp_history_master.RemoveAt(current_image_temp_history_index);
                current_image_temp_history_render = current_image_temp_history_master;
            }
            else
            {
                current_image_temp_history_render.RemoveAt(current_image_temp_history_render.Count - 1);
            }

            RestoreBackupAdjustments();
            RestoreBGColor();
            Rotation = 0;
            RotationOffset = 0;
            Crop = string.Empty;
            EditDirty = false;
        }

        /// <summary>
        /// An unchanged edit is dropped just as in CancelEdit. A changed one writes rotation and
        /// crop into the open step and makes render the master, which discards any undone steps.
        /// Example: Rotation 90 with offset 0 is stored as "90:0".
        /// </summary>
        public void ConfirmEdit()
        {
            if (!EditDirty)
            {
                current_image_temp_history_index--;
                if (current_image_temp_history_master[current_image_temp_history_master.Count - 1] == current_image_temp_history_render[current_image_temp_history_render.Count - 1])
                {
                    current_image_temp_history_master.RemoveAt(current_image_temp_history_index);
                    current_image_temp_history_render = current_image_temp_history_master;
                }
                else
                {
                    current_image_temp_history_render.RemoveAt(current_image_temp_history_render.Count - 1);
                }
            }
            else
            {
                if (!Rotation.Equals(0) || !RotationOffset.Equals(0))
                {
                    current_temp_history[ImageFilter.Rotation].Value = Rotation.ToString() + ":" + RotationOffset.ToString();
                }

                if (!string.IsNullOrEmpty(Crop))
                {
                    current_temp_history[ImageFilter.Crop].Value = Crop;
                }
                this.current_image_temp_history_master = current_image_temp_history_render;
                UndoOpacity = 1;
                RedoOpacity = 0.5;
            }

            /// Update background color...
            var hist = current_image_temp_history_render.FindLast(HistoryType.Backup);
            // The background color lives in the latest Backup step. A changed color is written
            // there, and render becomes the master.
            if (hist != null && !hist[ImageFilter.BgColor].Value.Equals(BgColor))
            {
                hist[ImageFilter.BgColor].Value = BgColor;
                current_image_temp_history_render[HistoryType.Backup].Value = hist;
                current_image_temp_history_master = current_image_temp_history_render;
            }

            Rotation = 0;
            RotationOffset = 0;
            Crop = string.Empty;
            EditDirty = false;
        }

        /// <summary>
        /// Possible only while master has steps beyond the index. Render becomes the first index
        /// steps. Example: 4 steps at index 2 goes to index 3 with redo still full; at index 4 redo
        /// dims to 0.5.
        /// </summary>
        public void RedoHistory()
        {
            if (current_image_temp_history_master.Count - 1 >= current_image_temp_history_index)
            {
                current_image_temp_history_index++;
                this.current_image_temp_history_render = current_image_temp_history_master.GetRange(0, current_image_temp_history_index);
                RestoreBackupAdjustments();
                UndoOpacity = 1;
                RedoOpacity = current_image_temp_history_master.Count == current_image_temp_history_index ? 0.5 : 1;
            }
        }

        /// <summary>
        /// Render becomes the first index steps and the adjustment fields follow them. Example:
        /// index 3 goes to 2; at index 1, the base step, undo dims to 0.5.
        /// </summary>
        public void UndoHistory()
        {
            if (current_image_temp_history_index > 0)
            {
                current_image_temp_history_index--;
                this.current_image_temp_history_render = current_image_temp_history_master.GetRange(0, current_image_temp_history_index);
                RestoreBackupAdjustments();
                this.UndoOpacity = current_image_temp_history_index == 1 ? 0.5 : 1;
                this.RedoOpacity = 1;
            }
        }

        /// <summary>
        /// Copies the four adjustments from the latest Render step into the fields directly, so the
        /// setters write nothing back into the history, then notifies each binding. Missing values
        /// fall back to neutral: brightness and hue 0, contrast and saturation 1.
        /// </summary>
        private void RestoreBackupAdjustments()
        {
            IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Render);
            if (last != null && last.Count > 0)
            {
                if (last.Contains(ImageFilter.Brightness))
                {
                    this.brightness = Single.Parse(last[ImageFilter.Brightness].Value);
                }
                else
                {
                    this.brightness = 0;
                }

                if (last.Contains(ImageFilter.Contrast))
                {
                    this.contrast = Single.Parse(last[ImageFilter.Contrast].Value);
                }
                else
                {
                    this.contrast = 1;
                }

                if (last.Contains(ImageFilter.Hue))
                {
                    this.hue = Single.Parse(last[ImageFilter.Hue].Value);
                }
                else
                {
                    this.hue = 0;
                }

                if (last.Contains(ImageFilter.Saturation))
                {
                    this.saturation = Single.Parse(last[ImageFilter.Saturation].Value);
                }
                else
                {
                    this.saturation = 1;
                }
            }
            else
            {
                this.brightness = 0;
                this.contrast = 1;
                this.hue = 0;
                this.saturation = 1;
            }

            OnPropertyChanged("Brightness");
            OnPropertyChanged("Contrast");
            OnPropertyChanged("Hue");
            OnPropertyChanged("Saturation");
        }

        /// <summary>
        /// Sets the background field from the latest Backup step without raising PropertyChanged. A
        /// Backup step without BgColor leaves the current value. With no Backup step the color
        /// returns to "#FFFFFF".
        /// </summary>
        private void RestoreBGColor()
        {
            IndexedDictionary<ImageFilter, string> last = current_image_temp_history_render.FindLast(HistoryType.Backup);
            if (last != null && last.Count > 0)
            {
                if (last.Contains(ImageFilter.BgColor))
                {
                    bg_color = last[ImageFilter.BgColor].Value;
                }
            }
            else
            {
                bg_color = "#FFFFFF";
            }
        }
        #endregion Photo Edit
    }
}
