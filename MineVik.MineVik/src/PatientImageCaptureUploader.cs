/*
 * Uploads captured patient images for one timepoint on a background task. Each item's encrypted
 * cached capture is read, its stored edit history is applied, it is downsampled to the configured
 * size and quality, and it is sent with DataFactory.SetTimePointImage. Progress notifications are
 * optional. Afterwards a toast is shown, matching entries are removed from the locally saved
 * capture list, and a "FinishedUploadTimepointImages" message carries the timepoint id. Any
 * exception inside the try block is logged and, if notifications are on, reported as a failed
 * upload at the progress reached so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static MineVik.Data.Core.FileCache;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Interfaces;
using MineVik.Utilitys;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Pairs an image type code with the cache name under which its CaptureImageInfo is stored.
    /// </summary>
    public class PatientImageUploadItem
    {
        public string ImageTypeCode { get; set; }
        public string CacheName { get; set; }

        public PatientImageUploadItem() { }
    }

    public static class PatientImageCaptureUploader
    {
        public static void Run(string patient_id, string timepoint_id, List<PatientImageUploadItem> items, List<IPatientTimepointImage> cache_list, bool notifications_enabled)
        {
            Task.Run(() =>
            {
                int counter = 0;
                double progress = 0;
                // Notification id made of both ids plus the hash of all type codes joined. With an
                // empty items list, Aggregate throws here, before the try block, so that exception
                // is not caught below.
                string guid = patient_id + timepoint_id + items.Select(x => x.ImageTypeCode).Aggregate((i, j) => i + j).GetHashCode();
                var result = new OceanAsyncResult<string>(guid);
                float image_size = ImageCaptureSize.ScaleForSize(Program.GetImageCaptureSizeSetting().Size);
                float image_qual = ImageCaptureQuality.CompressionForQuality(Program.GetImageCaptureQualitySetting().Quality);
                try
                {
                    foreach (var item in items)
                    {
                        counter++;
                        if (notifications_enabled)
                        {
                            // Percentage is taken before progress is bumped, so with 4 items the
                            // bar reads 0, 25, 50, 75 and then 100 from the final notification.
                            int total = (int)((progress / items.Count) * 100);

                            // Only the iOS text shows the "counter of total" position; Android
                            // gets a fixed string and other platforms an empty one.
                            var message = Device.OnPlatform(string.Format(Strings.patient_image_capture_desc_ios, counter, items.Count), Strings.patient_image_capture_desc_android, string.Empty);
                            DependencyService.Get<IPushNotifications>().DisplayProgressNotification(guid, Strings.title_patient_image_capture, message, total);
                        }
                        // A missing capture or an empty ImageData skips the upload, but the item
                        // still counts toward progress.
                        var capture_image = Program.GetOceanCache().GetEncryptedTempData<CaptureImageInfo>(CacheScope.Server, item.CacheName);
                        if (capture_image != null)
                        {
                            if (capture_image.ImageData != null && capture_image.ImageData.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(capture_image.EditHistory))
                                {
                                    // Edit history is JSON keyed by history type, each holding
                                    // image filters and their values, and it is replayed on the
                                    // raw bytes before downsampling.
                                    var history = JsonConvert.DeserializeObject<IndexedDictionary<global::MineVik.MobileShared.Interfaces.HistoryType, IndexedDictionary<global::MineVik.MobileShared.Interfaces.ImageFilter, string>>>(capture_image.EditHistory);
                                    capture_image.ImageData = DependencyService.Get<IImageEditing>().ApplyAdjustments(capture_image.ImageData, history);
                                }
                                capture_image.ImageData = DependencyService.Get<IImageEditing>().DownSample(capture_image.ImageData, image_size, image_size, image_qual);
                                DataFactory.SetTimePointImage(Program.GetOcean(), patient_id, timepoint_id, item.ImageTypeCode, capture_image.ImageData);
                            }
                        }
                        progress++;
                    }
                    if (notifications_enabled)
                    {
                        DependencyService.Get<IPushNotifications>().DisplayProgressNotification(guid, Strings.title_patient_image_capture, string.Format(Strings.label_finished_upload_images, items.Count), 100);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var _toast = new TextToast(Strings.tm_upload_finished);
                        App.Current.CurrentPage?.ToastLayout.ShowToast(_toast, ToastWrapper.Position.Bot);
                    });

                    // Key is both GUIDs in "B" form, braces included, concatenated; ids that are
                    // not GUIDs throw here after every upload has run, and the catch block reports
                    // it as a failure.
                    var cache_key = Guid.Parse(patient_id).ToString("B") + Guid.Parse(timepoint_id).ToString("B");
                    var data = Program.GetOceanCache().GetPatientImageCaptureData<List<PatientImageCaptureImage>>(cache_key);
                    // For each uploaded entry, only the first saved image of the same type is
                    // looked at, and it is removed only if its thumbnail bytes equal the uploaded
                    // one's, so an image of that type whose thumbnail differs stays in the saved
                    // list.
                    foreach (var cache_item in cache_list)
                    {
                        var img = data.FirstOrDefault(x => x.ImageType.Equals(cache_item.ImageInfo.ImageType));
                        if (img != null)
                            if (img.ThumbImage.SequenceEqual(cache_item.ThumbImage))
                                data.Remove(img);
                    }

                    Program.GetOceanCache().SetPatientImageCaptureData(cache_key, data);
                    // Sender is an empty string, so subscribers must listen for a string sender
                    // with a string argument, which here is the timepoint id.
                    MessagingCenter.Send(string.Empty, "FinishedUploadTimepointImages", timepoint_id);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                    if (notifications_enabled)
                    {
                        DependencyService.Get<IPushNotifications>().DisplayProgressNotification(guid, Strings.title_patient_image_capture, Strings.label_upload_failed, (int)((progress / items.Count) * 100));
                    }
                }
            });
        }

    }
}
