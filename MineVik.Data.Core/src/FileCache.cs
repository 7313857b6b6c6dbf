/*
 * Keeps a disk cache under one root directory: typed objects are stored as XML files named after a
 * key in a "data" folder, while aquarium media, custom media, thumbnails, document temp files and
 * image captures live in their own subfolders. Every folder getter builds its path from
 * GetCacheDir and creates missing directories each time it is read, so callers need no setup step.
 * Most methods catch their own exceptions, pass them to ExceptionHandler.HandleException and
 * return null, false or an empty string instead. An empty sanitized key makes GetData, SetData and
 * DeleteData throw ArgumentException. One shared instance is made by the first GetInstance call.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Aquarium;
using MineVik.Utility;
using MineVik.Utility.IO;

namespace MineVik.Data.Core
{
    public class FileCache
    {
        /// <summary>
        /// Scopes that GetCacheDir maps to folders: in this class Shared, Server and Application
        /// all resolve to the cache root, while User and Assets resolve to an empty string, which
        /// makes UseCache false for them.
        /// </summary>
        public enum CacheScope
        {
            Shared = 0,
            Server = 1,
            // The cache for all servers (the "shared" folder) is Shared here and Application in the
            // app's file cache: one scope under two names.
            Application = Shared,
            User = 3,
            /// <summary>
            /// Takes the value 4 implicitly, one past User.
            /// </summary>
            Assets
        }
        
        /// <summary>
        /// An empty root makes GetCacheDir return empty for every scope, so UseCache is false and
        /// no folders are created.
        /// </summary>
        protected string _CacheRootDir = String.Empty;
        public string CacheRootDir { get { return _CacheRootDir; } }

        protected FileManager _FileManager;

        protected FileCache(string cacheDirectory, FileManager fmgr)
        {
            _CacheRootDir = cacheDirectory;
            _FileManager = fmgr;
        }

        /// <summary>
        /// Read only by ImageCaptureCacheDir, which removes an existing imagecapture folder while
        /// this is false.
        /// </summary>
        private static bool _ImageCaptureCacheCleared = false;

        static FileCache()
        {
        }

        private static FileCache _Instance;
        /// <summary>
        /// Creates the instance on the first call only; later calls return it and ignore their
        /// arguments, and if construction throws, the handler runs and null is returned.
        /// </summary>
        public static FileCache GetInstance(string cacheDirectory, FileManager fmgr)
        {
            try
            {
                if (_Instance == null)
                {
                    _Instance = new FileCache(cacheDirectory, fmgr);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return _Instance;
        }

        private string GetDataCacheFilePath(CacheScope scope, string key)
        {
            return Path.Combine(
                GetDataCacheDir(scope), 
                key + ".xml");
        }
        
        /// <summary>
        /// Returns a new T when the file is missing, empty or unreadable, and also when
        /// deserialization fails, in which case the file is deleted so the next call starts clean.
        /// </summary>
        public T GetData<T>(CacheScope scope, string key) where T : new()
        {
            // The path uses key exactly as passed; the lowered, sanitized copy made next is used
            // only to reject keys and in the log line.
            string filePath = GetDataCacheFilePath(scope, key);
            
            // Example: a key made only of characters invalid in file names sanitizes to empty and
            // throws.
            key = GetValidFileName(key.ToLower());
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Invalid key specified.");

            T data = new T();
            
            try
            {
                // GetFileText gives null for a missing file, so a key never stored yields the new
                // T made above.
                var xml = GetFileText(filePath);

                Debug.WriteLine("GetData Key: {0}, Xml: {1}", key, xml);
                
                if(!string.IsNullOrEmpty(xml))
                {
                    // No extra known types are passed to the deserializer.
                    Type[] types = null;
                    data = SerializationHelpers.DeserializeObjectFromXmlString<T>(
                        xml, types);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);

                // Delete corrupted file
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            
            return data;
        }

        /// <summary>
        /// Overwrites by delete-then-write: the old file is removed first, then a new one is
        /// written only if serialization produced text. Passing null data therefore clears the
        /// entry and returns false; true means the file was written. If serialization throws, the
        /// old file is left in place.
        /// </summary>
        public bool SetData<T>(
            CacheScope scope, string key, T data) where T : new()
        {
            string filePath = GetDataCacheFilePath(scope, key);
            bool saved = false;
            
            key = GetValidFileName(key.ToLower());
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Invalid key specified.");
            
            try
            {
                // Serialize the object
                string xml = string.Empty;
                if (data != null)
                {
                    xml = SerializationHelpers.SerializeObjectToXmlString(
                        data, false);
                }

                Debug.WriteLine("SetData Key: {0}, Xml: {1}", key, xml);
              
                // Remove existing content
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // Write to the cache file
                if (!String.IsNullOrEmpty(xml))
                {
                    File.WriteAllText(filePath, xml);
                    saved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return saved;
        }

        /// <summary>
        /// Returns true only when a file existed and its delete did not throw; a missing file gives
        /// false.
        /// </summary>
        public bool DeleteData(CacheScope scope, string key)
        {
            string filePath = GetDataCacheFilePath(scope, key);
            bool deleted = false;

            key = GetValidFileName(key.ToLower());
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException("Invalid key specified.");

            try
            {
                // Remove existing file
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    deleted = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return deleted;
        }

        /// <summary>
        /// Returns null when the file is missing or reading fails; GetData treats null like empty
        /// text.
        /// </summary>
        protected string GetFileText(string path)
        {
            string retText = null;

            try
            {
                if (File.Exists(path))
                {
                    retText = File.ReadAllText(path);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return retText;
        }

        /// <summary>
        /// Returns null when the file is missing or reading fails.
        /// </summary>
        protected byte[] GetFileBinary(string path)
        {
            byte[] retBinary = null;
            
            try
            {
                if (File.Exists(path))
                {
                    retBinary = File.ReadAllBytes(path);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return retBinary;
        }
        
      
        #region DOCUMENTS
        
        /// <summary>
        /// Path of the doc_temp folder under the Server scope, created if missing.
        /// </summary>
        public string GetDocumentsCacheDir
        { 
            get 
            { 
                string dir = GetCacheDir(CacheScope.Server);
                try
                {
                    dir = Path.Combine(dir, "doc_temp");
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                }
                catch(Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }
                return dir;
            }
        }
        #endregion

        #region AQUARIUM
        /// <summary>
        /// Server-scope aquarium folder; it stays empty when the scope has no folder, and the
        /// thumbnail and custom-media getters build on it.
        /// </summary>
        private string AquariumDataCacheDir
        {
            get
            {
                string dir = GetCacheDir(CacheScope.Server);
                try
                {
                    if(!string.IsNullOrEmpty(dir))
                    {
                        dir = Path.Combine(dir, "aquarium");
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }
                
                return dir;
            }
        }
        
        /// <summary>
        /// aquarium/thumbnails under the Server scope, created on each read.
        /// </summary>
        private string AquariumThumbnailCacheDir
        {
            get
            {
                string dir = AquariumDataCacheDir;
                try
                {
                    if (!string.IsNullOrEmpty(dir))
                    {
                        dir = Path.Combine(dir, "thumbnails");
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }

                return dir;
            }
        }
        
        /// <summary>
        /// aquarium/media under the Shared scope. With the base GetCacheDir, Shared and Server both
        /// give the root, so this is the same folder as AquariumCustomMediaCacheDir and clearing
        /// either clears both; an override of GetCacheDir can separate them.
        /// </summary>
        private string AquariumMediaCacheDir
        {
            get
            {
                string dir = GetCacheDir(CacheScope.Shared);
                try
                {
                    if (!string.IsNullOrEmpty(dir))
                    {
                        dir = Path.Combine(dir, "aquarium");
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        dir = Path.Combine(dir, "media");
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }

                return dir;
            }
        }

        /// <summary>
        /// aquarium/media under the Server scope, reached through AquariumDataCacheDir.
        /// </summary>
        private string AquariumCustomMediaCacheDir
        {
            get
            {
                string dir = AquariumDataCacheDir;
                try
                {
                    if (!string.IsNullOrEmpty(dir))
                    {
                        dir = Path.Combine(dir, "media");
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }

                return dir;
            }
        }

        /// <summary>
        /// The cached file is named after source.Name with invalid characters removed, the same
        /// mapping that SetAquariumMediaFile, DeleteAquariumMediaFile and
        /// GetAquariumMediaFileDecrypted use.
        /// </summary>
        public bool AquariumMediaFileExists(IAquariumMediaFileSource source)
        {
            bool fileExists = false;
            try
            {
                string dir = AquariumMediaCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    fileExists = File.Exists(Path.Combine(dir, GetValidFileName(source.Name)));
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileExists;
        }

        /// <summary>
        /// Looks up the sanitized pres.MediaFileName in the custom media folder.
        /// </summary>
        public bool AquariumCustomMediaFileExists(IAquariumPresentation pres)
        {
            bool fileExists = false;
            try
            {
                string dir = AquariumCustomMediaCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    fileExists = File.Exists(Path.Combine(dir, GetValidFileName(pres.MediaFileName)));
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileExists;
        }

        public bool DeleteAquariumMediaFile(IAquariumMediaFileSource source)
        {
            bool fileDeleted = false;
            try
            {
                string dir = AquariumMediaCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    string file = Path.Combine(dir, GetValidFileName(source.Name));
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        fileDeleted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileDeleted;
        }

        /// <summary>
        /// Resolves the file through GetAquariumCustomMediaPath, so it targets the same file the
        /// setter writes.
        /// </summary>
        public bool DeleteAquariumCustomMediaFile(IAquariumPresentation pres)
        {
            bool fileDeleted = false;
            try
            {
                string file = GetAquariumCustomMediaPath(pres);
                if (File.Exists(file))
                {
                    File.Delete(file);
                    fileDeleted = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileDeleted;
        }

        /// <summary>
        /// Reads the cached media file and, for sources of type EncryptedFile, decrypts it with
        /// source.Key. Returns null when the folder is unavailable, the file is missing or
        /// decryption fails.
        /// </summary>
        public byte[] GetAquariumMediaFileDecrypted(
            IAquariumMediaFileSource source, ProgressCallback progressCallback)
        {
            byte[] fileData = null;
            try
            {
                string dir = AquariumMediaCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    string file = Path.Combine(dir, GetValidFileName(source.Name));
                    if (File.Exists(file))
                    {
                        fileData = GetFileBinary(file);
                        try
                        {
                            // Other source types are returned exactly as read.
                            if (source.SourceType == (int)enumFileSourceType.EncryptedFile)
                            {
                                var key = source.Key;
                                // The IV is the UTF-8 bytes of the first key.Length characters of
                                // the raw, unsanitized source.Name, reversed. Example: a 16-byte
                                // key and the name "abcdefghijklmnopq.bin" give the bytes of
                                // "ponmlkjihgfedcba"; ASCII names give exactly key.Length bytes. A
                                // name shorter than the key makes Substring throw, which lands in
                                // the catch below.
                                var iv = System.Text.Encoding.UTF8.GetBytes(source.Name.Substring(0, key.Length));
                                Array.Reverse(iv);  // iv must be in reverse order

                                fileData = Crypto.DecryptData(key, iv, fileData);
                            }
                        }
                        catch (Exception ex)
                        {
                            MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                            // A file that cannot be decrypted is removed, so
                            // AquariumMediaFileExists then reports false for it.
                            File.Delete(file);
                            fileData = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
                   
            return fileData;
        }

        /// <summary>
        /// Stores the bytes exactly as given, overwriting any existing file; decryption happens
        /// only on read. Null or empty data writes nothing and returns false.
        /// </summary>
        public bool SetAquariumMediaFile(IAquariumMediaFileSource source, byte[] fileData)
        {
            bool fileSaved = false;
            try
            {
                string dir = AquariumMediaCacheDir;
                if (!string.IsNullOrEmpty(dir) && (null != fileData) && (0 < fileData.Length))
                {
                    string file = Path.Combine(dir, GetValidFileName(source.Name));

                    Debug.WriteLine("Writing aquarium media file: {0}", source.Name);
                    File.WriteAllBytes(file, fileData);
                    fileSaved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileSaved;
        }

        /// <summary>
        /// Returns null only if building the path throws.
        /// </summary>
        public string GetAquariumCustomMediaPath(IAquariumPresentation pres)
        {
            string pathCustomFile = null;
            try
            {
                pathCustomFile = Path.Combine(
                    AquariumCustomMediaCacheDir, GetValidFileName(pres.MediaFileName));
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return pathCustomFile;
        }

        public bool SetAquariumCustomMediaFile(IAquariumPresentation pres, byte[] fileData)
        {
            bool fileSaved = false;
            try
            {
                string file = GetAquariumCustomMediaPath(pres);
                if (!string.IsNullOrEmpty(file) && (null != fileData) && (0 < fileData.Length))
                {
                    File.WriteAllBytes(file, fileData);
                    fileSaved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return fileSaved;
        }

        public byte[] GetAquariumThumbnail(IAquariumPresentation presentation)
        {
            byte[] thumbData = null;
            try
            {
                string dir = AquariumThumbnailCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    string file = Path.Combine(dir, GetValidFileName(presentation.ThumbFileName));
                    if (File.Exists(file))
                    {
                        thumbData = GetFileBinary(file);
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return thumbData;
        }

        /// <summary>
        /// Writes presentation.ThumbImage under the sanitized ThumbFileName, replacing any earlier
        /// file; failures reach only the handler, since nothing is returned.
        /// </summary>
        public void SetAquariumThumbnail(IAquariumPresentation presentation)
        {
            try
            {
                string dir = AquariumThumbnailCacheDir;
                if (!string.IsNullOrEmpty(dir))
                {
                    string file = Path.Combine(dir, GetValidFileName(presentation.ThumbFileName));

                    Debug.WriteLine("Writing aquarium thumbnail file: {0}", presentation.ThumbFileName);
                    File.WriteAllBytes(file, presentation.ThumbImage);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Reading AquariumThumbnailCacheDir creates the folder first, so this returns true
        /// whenever that creation and the recursive delete succeed, even if no thumbnails were
        /// cached; the next getter call recreates the folder.
        /// </summary>
        public bool ClearAquariumThumbnails()
        {
            bool dirRemoved = false;

            try
            {
                string dir = AquariumThumbnailCacheDir;
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                    dirRemoved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return dirRemoved;
        }
        
        /// <summary>
        /// Same pattern as ClearAquariumThumbnails: the getter creates the folder, then it is
        /// deleted recursively.
        /// </summary>
        public bool ClearAquariumMedia()
        {
            bool dirRemoved = false;
            
            try
            {
                string dir = AquariumMediaCacheDir;
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                    dirRemoved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return dirRemoved;
        }
        
        public bool ClearAquariumCustomMedia()
        {
            bool dirRemoved = false;
            
            try
            {
                string dir = AquariumCustomMediaCacheDir;
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                    dirRemoved = true;
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            
            return dirRemoved;
        }
        #endregion
        
        #region IMAGE CAPTURE
        /// <summary>
        /// Shared-scope imagecapture folder. When it exists and _ImageCaptureCacheCleared is false,
        /// it is removed with the non-recursive Directory.Delete and then recreated; if that delete
        /// throws, the handler runs and the path is still returned.
        /// </summary>
        public string ImageCaptureCacheDir
        {
            get
            {
                string dir = GetCacheDir(CacheScope.Shared);
                try
                {
                    if (!String.IsNullOrEmpty(dir))
                    {
                        dir = Path.Combine(dir, "imagecapture");
                        
                        if (Directory.Exists(dir) && !_ImageCaptureCacheCleared)
                            Directory.Delete(dir);
                        
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }
                }
                catch (Exception ex)
                {
                    MineVik.Utility.ExceptionHandler.HandleException(ex, true);
                }

                return dir;
            }
        }
        #endregion

        /// <summary>
        /// Drops, rather than replaces, each character the platform reports as invalid in file
        /// names, keeping the rest in order. If '/' is among them, "a/b" and "ab" both give "ab",
        /// so such keys share a file. A null argument throws.
        /// </summary>
        protected string GetValidFileName(string fileName)
        {
            StringBuilder sb = new StringBuilder(fileName.Length);
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            
            for(int i = 0; i < fileName.Length; i++)
            {
                char c = fileName[i];
                if (!(invalidFileNameChars.Contains(c)))
                    sb.Append(c);
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// True when GetCacheDir gives a non-empty folder; as a side effect, the root directory is
        /// created.
        /// </summary>
        public bool UseCache(CacheScope scope)
        {
            return (!string.IsNullOrEmpty(GetCacheDir(scope)));
        }

        /// <summary>
        /// The scope folder plus "data", created on demand; empty when UseCache is false.
        /// </summary>
        public string GetDataCacheDir(CacheScope scope)
        {
            string dir = string.Empty;
            try
            {
                if (UseCache(scope))
                {
                    dir = Path.Combine(GetCacheDir(scope), "data");
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return dir;
        }

        /// <summary>
        /// Creates the root if missing, then maps Shared, Server and Application to the root
        /// itself; User, Assets and any other value fall through the switch and return empty. It is
        /// virtual, so a subclass can give scopes their own folders, and every other getter picks
        /// that up.
        /// </summary>
        public virtual string GetCacheDir(CacheScope scope)
        {
            string dir = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(CacheRootDir))
                {
                    if (!Directory.Exists(CacheRootDir))
                        Directory.CreateDirectory(CacheRootDir);

                    switch (scope)
                    {
                        case CacheScope.Shared:
                        case CacheScope.Server:
                            dir = CacheRootDir;

                            if (!Directory.Exists(dir))
                                Directory.CreateDirectory(dir);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

            return dir;
        }

        /// <summary>
        /// With the base GetCacheDir, Shared and Server both resolve to the root, so clearing
        /// either deletes the whole cache, including the data, aquarium, doc_temp and imagecapture
        /// folders; User and Assets do nothing.
        /// </summary>
        public void ClearCache(CacheScope scope)
        {
            try
            {
                if(UseCache(scope))
                {
                    // Clear all files, explicitly including subfolders
                    Directory.Delete(GetCacheDir(scope), true);
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
