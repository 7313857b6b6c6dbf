/*
 * Returns a local path to a decrypted copy of a cached media file, downloading it into the file
 * cache first when it is missing. The synchronous method does the work, and the async form runs it
 * on a pool thread and passes the result to a callback.
 */
using System;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Aquarium;
using MineVik.Utility;
using MineVik.Utility.IO;
using MineVik.Data.Core.Ocean;

namespace MineVik.Data.Core.Aquarium
{ 
    public class DataFactory
    {
        #region MEDIAFILESOURCE
        public static void GetMediaFileAsync(
            FileCache cache, IAquariumMediaFileSource source, OceanAsyncCallback<string> callback,
            ProgressCallback progressCallback)
        {
            // The callback runs inside finally, so it is still invoked if building the result
            // throws, and it then receives null.
            ThreadPool.QueueUserWorkItem(
                () =>
                {
                    OceanAsyncResult<string> ar = null;
                    try
                    {
                        ar = new OceanAsyncResult<string>(
                            GetMediaFile(cache, source,
                            progressCallback));
                    }
                    finally
                    {
                        if (null != callback)
                        {
                            callback(ar);
                        }
                    }
                }
            );
        }

        public static string GetMediaFile(
            FileCache cache, IAquariumMediaFileSource source, ProgressCallback progressCallback)
        {
            string fileName = null;
            try
            {
                if (!cache.AquariumMediaFileExists(source))
                {
                    // The bytes are fetched with a GET request and no token, and reading Result
                    // waits for them on this thread.
                    byte[] fileData = NetHelpers.GetResponseBinary(
                        new Uri(source.URL), 
                        "GET",   // HTTPMETHOD_GET
                        null,    // token
                        progressCallback).Result;    
                    cache.SetAquariumMediaFile(source, fileData);
                }
                // The cache is checked again so that a failed or skipped store leaves the result
                // null.
                if (cache.AquariumMediaFileExists(source))
                {
                    string dir = Path.Combine(cache.GetCacheDir(FileCache.CacheScope.Shared), "Temp");
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // A fresh GUID gives each call its own temp file, so concurrent calls do not
                    // overwrite one another, and nothing here deletes it.
                    string file = Path.Combine(dir, "tmp" + Guid.NewGuid().ToString("N") + ".tmp");
                    File.WriteAllBytes(file, cache.GetAquariumMediaFileDecrypted(source, progressCallback));

                    if (File.Exists(file))
                    {
                        fileName = file;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is handled and swallowed, so any failure returns null.
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return fileName;
        }
        #endregion
    }
}
