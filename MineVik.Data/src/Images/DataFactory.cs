using System;
using System.Collections.Generic;
using System.Linq;

using MineVik.Utility;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Images;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Images;

namespace MineVik.Data.Images
{
    /// <summary>
    /// This class contains all the functions used to get a/v information from the server.
    /// </summary>
    public class DataFactory
    {
        /// <summary>
        /// Static cache of layouts shared by all callers; nothing in this class reads or writes it.
        /// </summary>
        public static List<IImageLayout> ImagingLayouts = null;
        /// <summary>
        /// Flag kept beside ImagingLayouts; this class never sets it.
        /// </summary>
        public static bool ImagingLayoutsLoaded = false;

        #region AVProxy

        /// <summary>
        /// Function retrieves all the default image layouts.
        /// </summary>
        public static void GetImageLayoutsAsync(OceanBase ocean, OceanAsyncCallback<List<ImageLayout>> callback)
        {
            // Runs GetImageLayouts on a pool thread and always calls the callback from finally.
            // GetImageLayouts catches its own exceptions, so result is normally set; callback is
            // not null-checked here and must be given.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<List<ImageLayout>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<ImageLayout>>(GetImageLayouts(ocean));
                }
                finally
                {
                    callback(result);
                }
                return;
            }));
        }

        /// <summary>
        /// Function retrieves all the default image layouts.
        /// </summary>
        public static List<ImageLayout> GetImageLayouts(OceanBase ocean)
        {
            // Starts as an empty list so a failure in the proxy still returns an empty list, but
            // the proxy's own return value replaces it and may be null.
            List<ImageLayout> layouts = new List<ImageLayout>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                layouts = images.GetImageLayouts();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return layouts;
        }

        /// <summary>
        /// Gets the image from the server async.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="cache">Cache.</param>
        /// <param name="callback">Callback.</param>
        public static void GetImageAsync(OceanBase ocean, IImageInfo2 info, int width, int height,
            OceanFileCache cache, OceanAsyncCallback<byte[]> callback)
        {
            GetImageAsync(ocean, info, width, height, cache, callback, null);
        }

        /// <summary>
        /// Gets the image from the server async.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="cache">Cache.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static void GetImageAsync(OceanBase ocean, IImageInfo2 info,
            int width,
            int height,
            OceanFileCache cache,
            OceanAsyncCallback<byte[]> callback,
            OceanProgressCallback progressCallback)
        {

            GetImageAsync(ocean, info, width, height, true, true, cache, callback, progressCallback);
        }

        /// <summary>
        /// Gets the image from the server async.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="grab_from_cache">If set to <c>true</c> grab_from_cache.</param>
        /// <param name="save_to_cache">If set to <c>true</c> save_to_cache.</param>
        /// <param name="cache">Cache.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static void GetImageAsync(OceanBase ocean, IImageInfo2 info,
            int width,
            int height,
            bool grab_from_cache,
            bool save_to_cache,
            OceanFileCache cache,
            OceanAsyncCallback<byte[]> callback,
            OceanProgressCallback progressCallback)
        {
            // Work runs on a pool thread and the callback is invoked on that thread, not on the UI
            // thread. The callback is optional here: it is checked for null both when building the
            // result and in finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<byte[]> result = null;
                try
                {
                    // GetImage catches its own exceptions, so a failed download arrives in the
                    // callback as a result wrapping null rather than as an exception.
                    byte[] image = GetImage(ocean, info, width, height, grab_from_cache, save_to_cache, cache, progressCallback);
                    if (callback != null)
                    {
                        result = new OceanAsyncResult<byte[]>(image);
                    }
                    // Drops the local reference to the image bytes; the result still holds them.
                    image = null;
                }
                finally
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
            }));
        }




        /// <summary>
        /// Gets the image from the server.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="cache">Cache.</param>
        public static byte[] GetImage(OceanBase ocean, IImageInfo2 info, int width, int height, OceanFileCache cache)
        {
            return GetImage(ocean, info, width, height, cache, null);
        }

        /// <summary>
        /// Gets the image from the server.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="cache">Cache.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static byte[] GetImage(OceanBase ocean, IImageInfo2 info,
            int width,
            int height,
            OceanFileCache cache,
            OceanProgressCallback progressCallback)
        {

            return GetImage(ocean, info, width, height, true, true, cache, progressCallback);
        }

        /// <summary>
        /// Gets the image from the server.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="grab_from_cache">If set to <c>true</c> grab_from_cache.</param>
        /// <param name="save_to_cache">If set to <c>true</c> save_to_cache.</param>
        /// <param name="cache">Cache.</param>
        public static byte[] GetImage(OceanBase ocean, IImageInfo2 info,
            int width,
            int height,
            bool grab_from_cache,
            bool save_to_cache,
            OceanFileCache cache)
        {
            return GetImage(ocean, info, width, height, grab_from_cache, save_to_cache, cache, null);
        }

        /// <summary>
        /// Gets the image from the server.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Info.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="grab_from_cache">If set to <c>true</c> grab_from_cache.</param>
        /// <param name="save_to_cache">If set to <c>true</c> save_to_cache.</param>
        /// <param name="cache">Cache.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static byte[] GetImage(OceanBase ocean, IImageInfo2 info,
            int width,
            int height,
            bool grab_from_cache,
            bool save_to_cache,
            OceanFileCache cache,
            OceanProgressCallback progressCallback)
        {
            // Cache-first lookup: a cached copy is returned as is and the server is asked only
            // when the cache is skipped or holds nothing. Any exception, from the cache or the
            // proxy, is passed to ExceptionHandler and the method then returns whatever image
            // holds, which may be null.
            byte[] image = null;
            try
            {
			    // With grab_from_cache false the cache is not read at all, so every call goes to
			    // the server; with save_to_cache false the result is not written back. Both flags
			    // are independent.
			    if (grab_from_cache)
            	{
					image = cache.GetImageFile(info, width, height);
				}
				
                // An empty array from the cache counts the same as a miss, so a zero-length file
                // left in the cache never stops a fresh fetch from the server.
                if (image == null || image.Length == 0)
                {
                    // Get the image from the server
                    ImagesProxy image_proxy = new ImagesProxy(ocean);
                    // The server request is keyed by patient other ID, timepoint code and image
                    // type, while the cache is keyed by the whole info plus width and height, so
                    // the same picture at two sizes is cached twice.
                    image = image_proxy.GetImage(info.PatientOtherID, info.TimepointCode, info.ImageType, width, height, progressCallback);
                    // Only a non-empty result is written to the cache; a null or empty reply from
                    // the server leaves the cache untouched, so the next call tries the server
                    // again.
                    if (image != null && image.Length > 0 && save_to_cache)
                        cache.SetImageFile(info, width, height, image);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return image;
        }

        /// <summary>
        /// Function retrieves all the images from the server at the specified width and height. 
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity_id">patient id.</param>
        /// <param name="infos">List of ImageInfo.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="grab_from_cache">grab from cache?</param>
        /// <param name="save_to_cache">save to cache?</param>
        /// <param name="cache">OceanFile cache.</param>
        /// <param name="callback">The callback function.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static void GetImagesAsync(OceanBase ocean, string entity_id,
            List<IPatientTimepointImage> infos,
            int width,
            int height,
            bool grab_from_cache,
            bool save_to_cache,
            OceanFileCache cache,
            OceanAsyncCallback<List<IPatientTimepointImage>> callback,
            OceanProgressCallback progressCallback)
        {
            // Same pattern as GetImageAsync: pool thread, optional callback, invoked from finally
            // so it runs even if GetImages throws outside its own catch.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<List<IPatientTimepointImage>> result = null;
                try
                {
                    // thumbs is the same list object as infos, so the caller's list is already
                    // updated when the callback runs.
                    List<IPatientTimepointImage> thumbs = GetImages(ocean, entity_id, infos, width, height, grab_from_cache, save_to_cache, cache, progressCallback);
                    if (callback != null)
                    {
                        result = new OceanAsyncResult<List<IPatientTimepointImage>>(thumbs);
                    }
                    thumbs = null;
                }
                finally
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
            }));
        }


        /// <summary>
        /// Function retrieves all the images from the server at the specified width and height. 
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity_id">patient id.</param>
        /// <param name="infos">List of ImageInfo.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="grab_from_cache">grab from cache?</param>
        /// <param name="save_to_cache">save to cache?</param>
        /// <param name="cache">OceanFile cache.</param>
        /// <param name="progressCallback">progress Callback.</param>
        public static List<IPatientTimepointImage> GetImages(OceanBase ocean, string entity_id,
            List<IPatientTimepointImage> infos,
            int width,
            int height,
            bool grab_from_cache,
            bool save_to_cache,
            OceanFileCache cache,
            OceanProgressCallback progressCallback)
        {
            // Batch variant of GetImage. The list passed in is updated in place and the same list
            // is returned, so callers see ThumbImage, Width and Height filled on their own
            // objects. img_infos collects only the entries that still need the server.
            List<ImageInfo2> img_infos = new List<ImageInfo2>();
            try
            {
                // A null or empty list is returned unchanged without touching the cache or the
                // server.
                if (infos == null || infos.Count == 0)
                    return infos;

                foreach (IPatientTimepointImage info in infos)
                {
                    // When grab_from_cache is true, ThumbImage is overwritten with the cache
                    // result, which may be null; when false, whatever ThumbImage already held is
                    // kept and a non-empty value there counts as a hit.
                    if (grab_from_cache)
                    {
                        info.ThumbImage = cache.GetImageFile(info.ImageInfo, width, height);
                    }
                    // Entries with no bytes go to the server list; the cast to ImageInfo2 throws
                    // if ImageInfo is some other IImageInfo2 type, and that exception ends the
                    // whole batch through the catch below.
                    if (info.ThumbImage == null || info.ThumbImage.Length.Equals(0))
                    {
                        img_infos.Add((ImageInfo2)info.ImageInfo);
                    }
                    else
                    {
                        // Width and Height are set only once bytes are present, so they describe
                        // the size actually held in ThumbImage.
                        info.Width = width;
                        info.Height = height;
                    }
                }

                // The server is called at most once per batch, with all misses together; if every
                // entry came from cache no request is made.
                if (img_infos.Count > 0)
                {
                    // Get the image from the server
                    ImagesProxy proxy = new ImagesProxy(ocean);
                    // The reply is matched back to the caller's entries by file name, not by
                    // position, so the server may return the images in any order or leave some
                    // out. Entries with no reply keep a null or empty ThumbImage.
                    foreach (IPatientTimepointImage ptpi in proxy.GetImages(entity_id, img_infos, width, height, progressCallback))
                    {
                        // Replies without an ImageInfo, a file name or bytes are skipped, so they
                        // never overwrite an entry or reach the cache.
                        if (ptpi.ImageInfo != null && !string.IsNullOrEmpty(ptpi.ImageInfo.FileName) && ptpi.ThumbImage != null && ptpi.ThumbImage.Length > 0)
                        {
                            // Find returns the first entry with an equal file name, so if two
                            // entries share a file name only the first one is filled. An entry
                            // whose ImageInfo or FileName is null makes this lambda throw, which
                            // ends the loop through the catch.
                            IPatientTimepointImage orig_info = infos.Find(x => x.ImageInfo.FileName.Equals(ptpi.ImageInfo.FileName));
                            if (orig_info != null)
                            {
                                orig_info.Width = width;
                                orig_info.Height = height;
                                orig_info.ThumbImage = ptpi.ThumbImage;
                                // The cache entry is written with the caller's ImageInfo, not the
                                // server's copy, so later cache lookups with the same info and
                                // size find it.
                                if (save_to_cache)
                                    cache.SetImageFile(orig_info.ImageInfo, width, height, orig_info.ThumbImage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            // Returned even after an exception, so some entries may be filled and others not.
            return infos;
        }

        /// <summary>
        /// Async call for getting the image information for a particular image from the AV DB.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patOtherID">patient other id.</param>
        /// <param name="timepointCode">timepoint code.</param>
        /// <param name="imageType">image type.</param>
        /// <param name="callback">Callback.</param>
        public static void GetImageInfoAsync(OceanBase ocean, string patOtherID,
            short timepointCode,
            int imageType,
            OceanAsyncCallback<IImageInfo> callback)
        {
            // Unlike the other async calls there is no try/finally: an exception here would escape
            // on the pool thread and the callback would not run. The callback must not be null.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                // GetImageInfo catches its own exceptions, so a failure reaches the callback as a
                // result wrapping null.
                OceanAsyncResult<IImageInfo> result = new OceanAsyncResult<IImageInfo>(
                    GetImageInfo(ocean, patOtherID, timepointCode, imageType));
                {
                    callback(result);
                }
                return;
            }));
        }

        /// <summary>
        /// Removes the directory storing all the thumbs and full size images for a particular account from the user's cache.
        /// </summary>
        /// <param name="patOtherID">patient other.</param>
        /// <param name="cache">Cache.</param>
        public static void DeleteImageDirectory(string patOtherID, OceanFileCache cache)
        {
            // Removes the cached files for this patient other ID only; nothing on the server is
            // changed.
            cache.DeleteImageDirectory(patOtherID);
        }

        /// <summary>
        /// Removes the specified image from cache.
        /// </summary>
        /// <param name="patOtherID">patient other</param>
        /// <param name="filename">filename</param>
        /// <param name="cache">Cache.</param>
        public static void DeleteImage(string patOtherID, string filename, OceanFileCache cache)
        {
            // Removes one cached file by patient other ID and file name; the server copy is
            // untouched.
            cache.DeleteImageFile(patOtherID, filename);
        }

        /// <summary>
        /// Function retrieves all the information for the specified image. Information
        /// contains its the y/c/m form information.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patOtherID">patient other id.</param>
        /// <param name="timepointCode">The timepoint code.</param>
        /// <param name="imageType">Type of the image.</param>
        public static IImageInfo GetImageInfo(OceanBase ocean, string patOtherID,
            short timepointCode,
            int imageType)
        {
            // Returns null when the proxy fails, after the exception has gone to ExceptionHandler.
            IImageInfo info = null;
            try
            {
                ImagesProxy proxy = new ImagesProxy(ocean);
                info = proxy.GetImageInfo(patOtherID, timepointCode, imageType);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return info;
        }

        /// <summary>
        /// Function retrieves all the ceph measurements for the specified ceph image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Information.</param>
        /// <param name="analysis_name">Analysis_Name</param>
        public static void GetImageCephMeasurementsAsync(OceanBase ocean, IImageInfo2 info, 
            string analysis_name,
            OceanAsyncCallback<List<CephMeasurementItem>> callback)
        {
            // callback is invoked without a null check, so callers must always pass one. A failure
            // arrives as a result wrapping null.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<List<CephMeasurementItem>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<CephMeasurementItem>>(GetImageCephMeasurements(ocean, info, analysis_name));
                }
                finally
                {
                    callback(result);
                }
            }));
        }

        /// <summary>
        /// Function retrieves all the ceph measurements for the specified ceph image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Information.</param>
        /// <param name="analysis_name">Analysis_Name</param>
        public static List<CephMeasurementItem> GetImageCephMeasurements(OceanBase ocean, IImageInfo2 info, string analysis_name)
        {
            // Stays null on failure, unlike the list getters that start from an empty list.
            List<CephMeasurementItem> measures = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                measures = images.GetImageCephMeasurements(info, analysis_name);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return measures;
        }



        /// <summary>
        /// Function retrieves all the Ceph data for the specified ceph image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Information.</param>
        /// <param name="analysis_name">Analysis name</param>
        public static void GetCephDataByImageInfo3Async(OceanBase ocean, IImageInfo2 info, 
            string analysis_name,
             OceanAsyncCallback<CephData> callback)
        {
            // callback is required here; it is called from finally with a result wrapping null
            // when the proxy fails.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<CephData> result = null;
                    try
                    {
                        result = new OceanAsyncResult<CephData>(GetCephDataByImageInfo3(ocean, info, analysis_name));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves all the Ceph data for the specified ceph image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="info">Information.</param>
        /// <param name="analysis_name">Analysis name</param>
        public static CephData GetCephDataByImageInfo3(OceanBase ocean, IImageInfo2 info, string analysis_name)
        {
            CephData ceph_data = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                ceph_data = images.GetCephDataByImageInfo3(info, analysis_name);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ceph_data;
        }

        /// <summary>
        /// Function retrieves image information for the specified Timepoint.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="timepoint_id">timepoint id</param>
        public static void GetImageInfo3ByTimepointAsync(OceanBase ocean, string timepoint_id, 
            OceanAsyncCallback<List<IPatientTimepointImage>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<IPatientTimepointImage>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<IPatientTimepointImage>>(GetImageInfo3ByTimepoint(ocean, timepoint_id));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves image information for the specified Timepoint.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="timepoint_id">timepoint id</param>
        public static List<IPatientTimepointImage> GetImageInfo3ByTimepoint(OceanBase ocean, string timepoint_id)
        {
            // Always returns a list, empty on failure or when the proxy returns null; ThumbImage
            // is left null on every entry so GetImages will fetch or load it later.
            List<IPatientTimepointImage> timepointImages = new List<IPatientTimepointImage>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                List<IImageInfo2> imageInfos = images.GetImageInfo3ByTimePoint(timepoint_id);
                if (imageInfos != null)
                {
                    foreach (IImageInfo2 info in imageInfos)
                    {
                        IPatientTimepointImage ptpi = MineVik.DataModel.Images.DataModelFactory.GetPatientTimepointImage();
                        ptpi.ImageInfo = info;
                        ptpi.ThumbImage = null;
                        timepointImages.Add(ptpi);
                    }
                    // The proxy's list is cleared after its items are copied into timepointImages; callers
                    // never see it.
                    imageInfos.Clear();
                    imageInfos = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return timepointImages;
        }

        /// <summary>
        /// Function retrieves image information for the specified TImepoint.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patOtherID">patient other</param>
        /// <param name="timepoint">timepoint</param>
        public static void GetTimePointImagesAsync(OceanBase ocean, string patOtherID, 
            ITimepoint timepoint,
            OceanAsyncCallback<List<IPatientTimepointImage>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<IPatientTimepointImage>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<IPatientTimepointImage>>(GetTimePointImages(ocean, patOtherID, timepoint));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves image information for the specified TImepoint.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patOtherID">patient other id.</param>
        /// <param name="timepoint">timepoint (id).</param>
        public static List<IPatientTimepointImage> GetTimePointImages(OceanBase ocean, string patOtherID, ITimepoint timepoint)
        {
            // Same wrapping as GetImageInfo3ByTimepoint but uses GetImageInfoByTimePoint with
            // timepoint.ID; a null timepoint throws inside the try and yields an empty list.
            List<IPatientTimepointImage> timepointImages = new List<IPatientTimepointImage>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                List<IImageInfo2> imageInfos = images.GetImageInfoByTimePoint(timepoint.ID);
                if (imageInfos != null)
                {
                    foreach (IImageInfo2 info in imageInfos)
                    {
                        IPatientTimepointImage ptpi = MineVik.DataModel.Images.DataModelFactory.GetPatientTimepointImage();
                        ptpi.ImageInfo = info;
                        ptpi.ThumbImage = null;
                        timepointImages.Add(ptpi);
                    }
                    imageInfos.Clear();
                    imageInfos = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return timepointImages;
        }

        /// <summary>
        /// Function retrieves all the time points for the specified patient_id.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patientID">patient id to query</param>
        public static void GetPatientTimePointsAsync(OceanBase ocean, string patientID,
            OceanAsyncCallback<List<ITimepoint>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<ITimepoint>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<ITimepoint>>(GetPatientTimePoints(ocean, patientID));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves all the time points for the specified patient_id.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="patientID">patient id to query</param>
        public static List<ITimepoint> GetPatientTimePoints(OceanBase ocean, string patientID)
        {
            // Always returns a list, empty on failure or when the query returns no recordset.
            List<ITimepoint> timepoints = new List<ITimepoint>();
            try
            {
                CommandExecutorProxy exe = new CommandExecutorProxy(ocean);
                CmdParams cmdParams = new CmdParams();
                CmdParam cmdParam1 = new CmdParam();
                cmdParam1.Name = "PatientID";
                cmdParam1.Value = patientID;
                cmdParams.Add(cmdParam1);
                // The patient ID is sent as a named command parameter, not built into the query
                // text.
                Recordset ret = exe.ExecuteSelectCommand(enumSelectCommandType.Select_GetPTPimageTimepointList, cmdParams);
                if (ret != null)
                {
                    while (!ret.EOF)
                    {
                        ITimepoint timepoint = MineVik.DataModel.Images.DataModelFactory.GetTimepoint();
                        // Each column is read only if present, so a recordset missing a column
                        // leaves that property at the value given by DataModelFactory.
                        if (ret.ContainsColumn("TimepointID"))
                        {
                            timepoint.ID = ret["TimepointID"].ValueString;
                        }
                        if (ret.ContainsColumn("Code"))
                        {
                            short code = 0;
                            // A Code that does not parse as a short, or lies outside its range,
                            // becomes 0 because TryParse sets code to 0 on failure.
                            short.TryParse(ret["Code"].ValueString, out code);
                            timepoint.Code = code;
                        }
                        if (ret.ContainsColumn("Description"))
                        {
                            timepoint.Description = ret["Description"].ValueString;
                        }
                        if (ret.ContainsColumn("DateTime"))
                        {
                            timepoint.DateTime = ret["DateTime"].ValueDateTime;
                        }
                        if (ret.ContainsColumn("DateTimeFormatted"))
                        {
                            timepoint.DateTimeFormatted = ret["DateTimeFormatted"].ValueString;
                        }
                        timepoints.Add(timepoint);
                        // Advances past the current row; without it the loop would never reach
                        // EOF.
                        ret.MoveNext();
                    }
                    // Close and Dispose run only when every row was read without error; an
                    // exception in the loop skips them.
                    ret.Close();
                    ret.Dispose();
                    ret = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return timepoints;
        }

        /// <summary>
        /// Function sets the image for the specified entity/type. If make default is true than the default
        /// appointment image will receives updating as well.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity">entity.</param>
        /// <param name="type">type.</param>
        /// <param name="makeDefault">make default?.</param>
        /// <param name="image">new image.</param>
        public static void SetEntityImageAsync(OceanBase ocean, IEntity entity,
            enumEntityType type,
            bool makeDefault,
            byte[] image,
            OceanAsyncCallback<bool> callback)
		{
            // callback is optional here; it is checked in finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<bool> result = null;
                    try
                    {
                        result = new OceanAsyncResult<bool>(SetEntityImage(ocean, entity, type, makeDefault, image));
                    }
                    finally
                    {
                        if(callback != null)
                            callback(result);
                    }
                    return;
                }));
        }

        /// <summary>
        /// Function sets the image for the specified entity/type. If make default is true than the default
        /// appointment image will receives updating as well.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity">entity.</param>
        /// <param name="type">type.</param>
        /// <param name="makeDefault">make default?.</param>
        /// <param name="image">new image.</param>
        public static bool SetEntityImage(OceanBase ocean, IEntity entity,
            enumEntityType type,
            bool makeDefault,
            byte[] image)
        {
            // Returns false when the proxy throws; the exception has already gone to
            // ExceptionHandler.
            bool ret = false;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                // makeDefault picks a different server call: SetEntityDefaultImage when true,
                // SetEntityImage otherwise. A null entity throws inside the try and returns false.
                if (makeDefault)
                {
                    ret = images.SetEntityDefaultImage(entity.ID, type, image);
                }
                else
                {
                    ret = images.SetEntityImage(entity.ID, type, image);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        /// <summary>
        /// Sets the tx card image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="locationID">location ID.</param>
        /// <param name="employeeID">employee ID.</param>
        /// <param name="recID">rec ID.</param>
        /// <param name="image">Image.</param>
        /// <param name="callback">Callback.</param>
        public static void SetTxCardImageAsync(OceanBase ocean, string locationID, string employeeID, string recID, byte[] image, OceanAsyncCallback<bool> callback)
        {
            // callback is optional; it is checked in finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<bool> result = null;
                    try
                    {
                        result = new OceanAsyncResult<bool>(SetTxCardImage(ocean, locationID, employeeID, recID, image));
                    }
                    finally
                    {
                        if (callback != null)
                            callback(result);
                    }
                }));
        }

        /// <summary>
        /// Uploads a treatment card image for the given location, employee and rec ID. Returns
        /// false if the proxy throws.
        /// </summary>
        public static bool SetTxCardImage(OceanBase ocean, string locationID, string employeeID, string recID, byte[] image)
        {
            bool ret = false;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                ret = images.SetTxCardImage(locationID, employeeID, recID, image);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        /// <summary>
        /// Retrieves the image associated with the specified entity.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entityID">Entity ID.</param>
        /// <param name="type">Type.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public static void GetEntityDefaultImageAsync(OceanBase ocean, string entityID,
            enumEntityType type, int width, int height,
            OceanAsyncCallback<byte[]> callback)
        {
            // Overload keyed by entity ID string rather than IEntity; callback is optional.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<byte[]> result = null;
                try
                {
                    result = new OceanAsyncResult<byte[]>(GetEntityDefaultImage(ocean, entityID, type, width, height));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
                return;
            }));
        }


        /// <summary>
        /// Retrieves the image associated with the specified entity.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity">Entity.</param>
        /// <param name="type">Type.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public static void GetEntityDefaultImageAsync(OceanBase ocean, IEntity entity,
            enumEntityType type, int width, int height,
            OceanAsyncCallback<byte[]> callback)
        {
            // callback is optional; a null entity makes GetEntityDefaultImage return null, not
            // throw.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<byte[]> result = null;
                    try
                    {
                        result = new OceanAsyncResult<byte[]>(GetEntityDefaultImage(ocean, entity, type, width, height));
                    }
                    finally
                    {
                        if (callback != null)
                            callback(result);
                    }
                    return;
                }));
        }

        /// <summary>
        /// Retrieves the image associated with the specified entity.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entity">Entity.</param>
        /// <param name="type">Type.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public static byte[] GetEntityDefaultImage(OceanBase ocean, IEntity entity,
            enumEntityType type, int width, int height)
        {
            // Null on failure; a null entity throws inside the try and is handled there.
            byte[] image = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                image = images.GetEntityDefaultImage(entity.ID, type, width, height, null); 
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return image;
        }

        /// <summary>
        /// Retrieves the image associated with the specified entity.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="entityID">Entity ID.</param>
        /// <param name="type">Type.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public static byte[] GetEntityDefaultImage(OceanBase ocean, string entityID,
            enumEntityType type, int width, int height)
        {
            byte[] image = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                image = images.GetEntityDefaultImage(entityID, type, width, height, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return image;
        }

        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static void GetToothChartImageDataForTreatmentCardEntryAsync(OceanBase ocean, string ptceID,
            OceanAsyncCallback<byte[]> callback)
        {
            // Full-size variant; callback is optional.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<byte[]> result = null;
                try
                {
                    result = new OceanAsyncResult<byte[]>(GetToothChartImageDataForTreatmentCardEntry(ocean, ptceID));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            }));
        }


        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static byte[] GetToothChartImageDataForTreatmentCardEntry(OceanBase ocean, string ptceID)
        {
            // Null on failure.
            byte[] tooth_chart = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                tooth_chart = images.GetToothChartImageDataForTreatmentCardEntry(ptceID, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return tooth_chart;
        }

        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// The data is also resized to the specified width, height.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static void GetToothChartImageDataForTreatmentCardEntryAsync(OceanBase ocean, string ptceID, int width, int height,
            OceanAsyncCallback<byte[]> callback)
        {
            // Sized variant; callback is optional.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<byte[]> result = null;
                    try
                    {
                        result = new OceanAsyncResult<byte[]>(GetToothChartImageDataForTreatmentCardEntry(ocean, ptceID, width, height));
                    }
                    finally
                    {
                        if (callback != null)
                            callback(result);
                    }
                }));
        }


        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// The data is also resized to the specified width, height.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static byte[] GetToothChartImageDataForTreatmentCardEntry(OceanBase ocean, string ptceID, int width, int height)
        {
            // Null on failure; the size is passed to the proxy as given.
            byte[] tooth_chart = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                tooth_chart = images.GetToothChartImageDataForTreatmentCardEntry(ptceID, width, height, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return tooth_chart;
        }

        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// The data is also resized to the specified width, height.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static void GetToothChartImageDataForTreatmentCardEntryAsync2(OceanBase ocean, string ptceID, int width, int height, string toothChartViewId,
            OceanAsyncCallback<byte[]> callback)
        {
            // Variant that also passes a tooth chart view ID; callback is optional.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
            {
                OceanAsyncResult<byte[]> result = null;
                try
                {
                    result = new OceanAsyncResult<byte[]>(GetToothChartImageDataForTreatmentCardEntry2(ocean, ptceID, width, height, toothChartViewId));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            }));
        }

        /// <summary>
        /// Function retrieves the base64 encoded tooth chart image data for the specified treatment card entry ID.
        /// The data is also resized to the specified width, height.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="ptceID">Treatment Card Entry ID.</param>
        public static byte[] GetToothChartImageDataForTreatmentCardEntry2(OceanBase ocean, string ptceID, int width, int height, string toothChartViewId)
        {
            // Null on failure.
            byte[] tooth_chart = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                tooth_chart = images.GetToothChartImageDataForTreatmentCardEntry2(ptceID, width, height, toothChartViewId, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return tooth_chart;
        }

        /// <summary>
        /// Function stores the patient's electronic signature image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="signature">Image byte array.</param>
        public static void SetSignatureImageAsync(OceanBase ocean, byte[] signature, 
            OceanAsyncCallback<bool> callback)
        {
            // callback is optional; it is checked in finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<bool> result = null;
                    try
                    {
                        result = new OceanAsyncResult<bool>(SetSignatureImage(ocean, signature));
                    }
                    finally
                    {
                        if (callback != null)
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function stores the patient's electronic signature image.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        /// <param name="signature">Image byte array.</param>
        public static bool SetSignatureImage(OceanBase ocean, byte[] signature)
        {
            // Returns false if the proxy throws.
            bool ret = false;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                ret = images.SetSignatureImage(signature);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        /// <summary>
        /// Function retrieves the set of default time point names.
        /// </summary>
        /// <param name="ocean">Ocean.</param>
        public static void GetDefaultTimePointNamesAsync(OceanBase ocean,
            OceanAsyncCallback<List<string>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<string>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<string>>(GetDefaultTimePointNames(ocean));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves the set of default time point names.
        /// </summary>
        public static List<string> GetDefaultTimePointNames(OceanBase ocean)
        {
            // Empty list on failure, but the proxy's value replaces it and may be null.
            List<string> names = new List<string>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                names = images.GetDefaultTimePointNames();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return names;
        }

        /// <summary>
        /// Function retrieves a list of capture sequence descriptions.
        /// </summary>
        public static void GetAllCaptureSequencesAsync(OceanBase ocean,
            OceanAsyncCallback<List<ImageSequence>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<ImageSequence>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<ImageSequence>>(GetAllCaptureSequences(ocean));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves a list of capture sequence descriptions.
        /// </summary>
        public static List<ImageSequence> GetAllCaptureSequences(OceanBase ocean)
        {
            // Empty list on failure; the proxy's return value may still be null.
            List<ImageSequence> sequences = new List<ImageSequence>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                sequences = images.GetAllCaptureSequences();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return sequences;
        }

        /// <summary>
        /// Function retrieves a list of image type descriptors.
        /// </summary>
        public static void GetImageDescriptorsAsync(OceanBase ocean,
            OceanAsyncCallback<List<ImageDescriptor>> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<List<ImageDescriptor>> result = null;
                    try
                    {
                        result = new OceanAsyncResult<List<ImageDescriptor>>(GetImageDescriptors(ocean));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function retrieves a list of image type descriptors.
        /// </summary>
        public static List<ImageDescriptor> GetImageDescriptors(OceanBase ocean)
        {
            // Empty list on failure; the proxy's return value may still be null.
            List<ImageDescriptor> descriptors = new List<ImageDescriptor>();
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                descriptors = images.GetImageDescriptors();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return descriptors;
        }

        /// <summary>
        /// Function adds a time point to the specified patient´s record.
        /// </summary>
        /// <param name="patId">Patient's id</param>
        /// <param name="tpName">Time Point Name</param>
        /// <param name="tpDate">Time Point Date</param>
        public static void AddTimePointAsync(OceanBase ocean, string patId, string tpName, DateTime tpDate,
            OceanAsyncCallback<PatientTimepoint> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<PatientTimepoint> result = null;
                    try
                    {
                        result = new OceanAsyncResult<PatientTimepoint>(AddTimePoint(ocean, patId, tpName, tpDate));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function adds a time point to the specified patient´s record.
        /// </summary>
        /// <param name="patId">Patient's id</param>
        /// <param name="tpName">Time Point Name</param>
        /// <param name="tpDate">Time Point Date</param>
        public static PatientTimepoint AddTimePoint(OceanBase ocean, string patId, string tpName, DateTime tpDate)
        {
            // Null when the add fails; callers must check before using the new timepoint.
            PatientTimepoint timepoint = null;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                timepoint = images.AddTimePoint(patId, tpName, tpDate);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return timepoint;
        }

        /// <summary>
        /// Function sets the specified time point image for the specified patient.
        /// </summary>
        /// <param name="patId">patient id</param>
        /// <param name="tpId">time point id</param>
        /// <param name="imageTypeCode">image type code</param>
        /// <param name="imageData">image data</param>
        public static void SetTimePointImageAsync(OceanBase ocean, string patId, string tpId, string imageTypeCode,
            byte[] imageData,
            OceanAsyncCallback<bool> callback)
        {
            // callback is required; it always runs from finally.
            ThreadPool.QueueUserWorkItem(new Action(delegate()
                {
                    OceanAsyncResult<bool> result = null;
                    try
                    {
                        result = new OceanAsyncResult<bool>(SetTimePointImage(ocean, patId, tpId, imageTypeCode, imageData));
                    }
                    finally
                    {
                        callback(result);
                    }
                }));
        }

        /// <summary>
        /// Function sets the specified time point image for the specified patient.
        /// </summary>
        /// <param name="patId">patient id</param>
        /// <param name="tpId">time point id</param>
        /// <param name="imageTypeCode">image type code</param>
        /// <param name="imageData">image data</param>
        public static bool SetTimePointImage(OceanBase ocean, string patId, string tpId, string imageTypeCode,
            byte[] imageData)
        {
            // Returns false if the proxy throws.
            bool ret = false;
            try
            {
                ImagesProxy images = new ImagesProxy(ocean);
                ret = images.SetTimePointImage(patId, tpId, imageTypeCode, imageData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        #endregion
    }
}
