/*
 * Stores cached objects, images and per-feature records as files under a per-server or shared
 * folder tree, with optional encryption. Objects are turned into XML by SerializationHelpers and
 * written as text, or as UTF-8 bytes passed through an OceanCrypto built from the shared _Ocean
 * reference. Reads reverse this path; on any exception they report it, delete the file and hand
 * back a fresh default instance. Folder getters compute and create their subfolders under
 * GetCacheDir on every access, so the Set, Get and Clear methods need no separate setup call.
 * Instances are shared per server ID through GetInstance, the only way to build one.
 */
using MineVik.Data.Core;
using MineVik.DataModel;
using MineVik.DataModel.Core.Images;
using MineVik.Utility;
using MineVik.Utility.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace MineVik.Data.Ocean
{
  /// <summary>
  /// Extends FileCache, relying on its UseCache, GetFileText and GetFileBinary helpers, and
  /// overrides GetCacheDir to lay out the scope folders that every other path here is built on.
  /// </summary>
  public class OceanFileCache : FileCache
  {
    /// <summary>
    /// Source of the active server, whose ActivationKey names the server cache folder, and the
    /// argument given to every OceanCrypto created here; set once in the constructor.
    /// </summary>
    private OceanBase _Ocean;

    /// <summary>
    /// One cache per server ID, created lazily by GetInstance; later calls for the same ID get the
    /// stored instance whatever directory and file manager they pass.
    /// </summary>
    private static Dictionary<string, OceanFileCache> _Instances;

    /// <summary>
    /// Builds the plain data file path: slashes in the key become hyphens and '.xml' is appended,
    /// so key 'patients/list' maps to 'patients-list.xml' in the scope's data folder. No
    /// lowercasing or other cleanup is applied here.
    /// </summary>
    private string GetDataCacheFilePath(CacheScope scope, string key)
    {
      key = key.Replace('/', '-');
      return Path.Combine(GetDataCacheDir(scope), key + ".xml");
    }

    /// <summary>
    /// Same mapping as GetDataCacheFilePath but into the temp folder; resolving it through
    /// TempCacheDir can create that folder and move existing data files into it.
    /// </summary>
    private string GetTempDataCacheFilePath(CacheScope scope, string key)
    {
      key = key.Replace('/', '-');
      return Path.Combine(TempCacheDir(scope), key + ".xml");
    }

    /// <summary>
    /// Reads an XML cache file and deserializes it into T. A missing or empty file yields new T(),
    /// and so does any failure, in which case the file is also deleted so the next read starts from
    /// nothing.
    /// </summary>
    public T GetData<T>(CacheScope scope, string key) where T : new()
    {
      // The path comes from the raw key; the lowercased, validated key below only gates the call
      // and labels the debug output.
      string dataCacheFilePath = GetDataCacheFilePath(scope, key);
      key = this.GetValidFileName(key.ToLower());
      // An empty key after validation throws before any file access and outside the try, so this
      // exception reaches the caller instead of the handler.
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        string Xml = base.GetFileText(dataCacheFilePath);
        // Only payloads of 1000 characters or fewer are written to the debug log.
        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("GetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }
        
        if (!string.IsNullOrEmpty(Xml))
        {
          Type[] genericTypes = null;
          // For List<X>, X is handed to the deserializer as an extra known type; List<Foo> passes
          // { typeof(Foo) }, while any other T passes null.
          if (typeof(T).GetTypeInfo().IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
          {
            Type genericType = typeof(T).GenericTypeArguments[0];
            genericTypes = new Type[] { genericType };
          }

          // XML that does not match T's shape throws into the catch below, which removes the file.
          t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml, genericTypes);
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        // Removing the unreadable file means a later GetData returns the default without retrying
        // the same bad content.
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Serializes data to XML and replaces the cache file. Returns true only when a non-empty XML
    /// string was written; null data or an empty serialization removes the old file and returns
    /// false.
    /// </summary>
    public Boolean SetData<T>(CacheScope scope, string key, T data) where T : new()
    {
      string dataCacheFilePath = GetDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
          Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
        }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }
        
        // The old file is removed before writing, so a null or empty payload leaves no file behind
        // rather than stale data.
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          File.WriteAllText(dataCacheFilePath, Xml);
          bRet = true;
        }

      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Removes one data file; returns true only if it existed and was deleted, false when it was
    /// absent or the delete threw.
    /// </summary>
    public Boolean DeleteData(CacheScope scope, string key)
    {
      string dataCacheFilePath = GetDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Encrypted counterpart of GetData: file bytes go through OceanCrypto.DecryptData, then UTF-8
    /// decoding and XML deserialization, with no List element type passed. Empty input or empty
    /// decrypted output yields new T(); any exception deletes the file.
    /// </summary>
    public T GetEncryptedData<T>(CacheScope scope, string key) where T : new()
    {
      string dataCacheFilePath = GetDataCacheFilePath(scope, key);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        byte[] encryptedData = base.GetFileBinary(dataCacheFilePath);
        if ((encryptedData != null) && (encryptedData.Length > 0))
        {
          // A new OceanCrypto is built from _Ocean on each call; none is kept on the instance.
          OceanCrypto oCrypto = new OceanCrypto(this._Ocean);
          encryptedData = oCrypto.DecryptData(encryptedData);
          if ((encryptedData != null) && (encryptedData.Length > 0))
          {
            // Decrypted bytes are read as UTF-8, matching the UTF-8 encoding used by
            // SetEncryptedData. The content is XML and is passed to the XML deserializer.
            string Xml = Encoding.UTF8.GetString(encryptedData, 0, encryptedData.Length);
            if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
            {
              // Only the key is logged for encrypted data, never the decrypted XML.
              Debug.WriteLine("GetEncryptedData Key: {0}", new object[] { key });
            }

            if (!string.IsNullOrEmpty(Xml))
            {
              t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Serializes to XML, encodes it as UTF-8, encrypts it and writes the bytes. The old file is
    /// removed first, so null data, empty XML or an empty encryption result leave no file and
    /// return false.
    /// </summary>
    public Boolean SetEncryptedData<T>(CacheScope scope, string key, T data) where T : new()
    {
      string dataCacheFilePath = GetDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
          Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
        }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetEncryptedData Key: {0}", new object[] { key });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          // UTF-8 here must match the decoding in GetEncryptedData; changing one without the other
          // makes stored files unreadable.
          byte[] toBeEncrypted = Encoding.UTF8.GetBytes(Xml);
          OceanCrypto oCrypto = new OceanCrypto(this._Ocean);
          toBeEncrypted = oCrypto.EncryptData(toBeEncrypted);
          if ((toBeEncrypted != null) && (toBeEncrypted.Length > 0))
          {
            File.WriteAllBytes(dataCacheFilePath, toBeEncrypted);
            toBeEncrypted = null;
            bRet = true;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Root folder for image files: 'images' under the server-scope cache folder, created if
    /// absent. Returns an empty string when server caching is off or a folder operation throws.
    /// </summary>
    private string ImageCacheDir
    {
      get
      {
        string imageCacheDir = string.Empty;
        try
        {
          if (base.UseCache(FileCache.CacheScope.Server))
          {
            string serverCacheDir = this.GetCacheDir(FileCache.CacheScope.Server);
            imageCacheDir = Path.Combine(serverCacheDir, "images");
            if (!Directory.Exists(imageCacheDir))
            {
              Directory.CreateDirectory(imageCacheDir);
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(ex, true);
        }

        return imageCacheDir;
      }
    }

    /// <summary>
    /// Encrypts and stores image bytes under a name that includes the requested size, in the
    /// patient's image folder. Returns true whenever server caching is on and no exception occurs,
    /// even if imageBits was null or empty or encryption returned nothing; then the old file is
    /// removed and nothing is written. Returns false when caching is off or an error was handled.
    /// </summary>
    public bool SetImageFile(IImageInfo2 imageInfo, int width, int height, byte[] imageBits)
    {
      try
      {
        string fileName = this.GetImageCacheFileName(imageInfo, width, height);
        if (base.UseCache(FileCache.CacheScope.Server))
        {
          // The file lands in images/<PatientOtherID>, or directly in images when the ID is empty.
          string fullFilePath = Path.Combine(this.PatientImageCacheDir(imageInfo.PatientOtherID), fileName);
          if (File.Exists(fullFilePath))
          {
            File.Delete(fullFilePath);
          }

          OceanCrypto oceanCrypto = new OceanCrypto(this._Ocean);
          if ((imageBits != null) && (imageBits.Length > 0))
          {
            // Only the encrypted form reaches disk; GetImageFile reverses it with an OceanCrypto
            // built the same way.
            imageBits = oceanCrypto.EncryptData(imageBits);
            if ((imageBits != null) && (imageBits.Length > 0))
            {
              File.WriteAllBytes(fullFilePath, imageBits);
              Debug.WriteLine("Writing image cache file: {0}, Server Date: {1}", new object[]
              {
                Path.GetFileName(fullFilePath),
                imageInfo.DateLastModified
              });
            }
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return false;
    }

    /// <summary>
    /// Folder 'treatmentcard' under the server cache folder, created on demand; empty when server
    /// caching is off or creation fails.
    /// </summary>
    private string TreatmentCardCacheDir
    {
      get
      {
        string treatmentCardDir = string.Empty;
        try
        {
          if (base.UseCache(FileCache.CacheScope.Server))
          {
            string serverCacheDir = this.GetCacheDir(FileCache.CacheScope.Server);

            treatmentCardDir = Path.Combine(serverCacheDir, "treatmentcard");
            if (!Directory.Exists(treatmentCardDir))
            {
              Directory.CreateDirectory(treatmentCardDir);
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(ex, true);
        }

        return treatmentCardDir;
      }
    }

    /// <summary>
    /// Writes T as plain XML to &lt;key&gt;.xml in the treatment card folder. The key is used
    /// unchanged for the file name, without the slash replacement of GetDataCacheFilePath; the old
    /// file is deleted first and true is returned only after a non-empty write.
    /// </summary>
    public Boolean SetTreatmentCardData<T>(string key, T data) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.TreatmentCardCacheDir, fname);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
          Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
        }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          File.WriteAllText(dataCacheFilePath, Xml);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Reads &lt;key&gt;.xml from the treatment card folder with the same rules as GetData: new T()
    /// when absent or empty, List element type forwarded, and the file deleted after any failure.
    /// </summary>
    public T GetTreatmentCardData<T>(string key) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.TreatmentCardCacheDir, fname);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        string Xml = base.GetFileText(dataCacheFilePath);
        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("GetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          Type[] genericTypes = null;
          if (typeof(T).GetTypeInfo().IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
          {
            Type genericType = typeof(T).GenericTypeArguments[0];
            genericTypes = new Type[] { genericType };
          }

          t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml, genericTypes);
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Deletes the whole treatment card folder with its contents. Reading TreatmentCardCacheDir
    /// creates the folder if needed, so this returns true whenever server caching is on and the
    /// delete succeeds; the next access recreates it empty.
    /// </summary>
    public Boolean ClearTreatmentCardCache()
    {
      Boolean bRet = false;

      try
      {
        string cacheDir = this.TreatmentCardCacheDir;
        if (!string.IsNullOrEmpty(cacheDir) && Directory.Exists(cacheDir))
        {
          Directory.Delete(cacheDir, true);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Returns 'secure_messages' under the server cache folder, creating it. Unlike the other
    /// folder getters it does not check UseCache first, and it yields an empty string only when an
    /// exception was handled.
    /// </summary>
    public string GetSecureMessagesCacheDir
    {
      get
      {
        string secureMessagesCacheDir = string.Empty;
        try
        {
          string serverCacheDir = this.GetCacheDir(FileCache.CacheScope.Server);
          secureMessagesCacheDir = Path.Combine(serverCacheDir, "secure_messages");
          if (!Directory.Exists(secureMessagesCacheDir))
          {
            Directory.CreateDirectory(secureMessagesCacheDir);
          }
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(ex, true);
        }

        return secureMessagesCacheDir;
      }
    }

    /// <summary>
    /// Folder 'patientsignin' under the server cache folder, created on demand; empty when server
    /// caching is off or creation fails.
    /// </summary>
    private string PatientSignInCacheDir
    {
      get
      {
        string patientSignInCacheDir = string.Empty;
        try
        {
          if (base.UseCache(FileCache.CacheScope.Server))
          {
            string serverCacheDir = this.GetCacheDir(FileCache.CacheScope.Server);

            patientSignInCacheDir = Path.Combine(serverCacheDir, "patientsignin");
            if (!Directory.Exists(patientSignInCacheDir))
            {
              Directory.CreateDirectory(patientSignInCacheDir);
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(ex, true);
        }

        return patientSignInCacheDir;
      }
    }

    /// <summary>
    /// Patient sign-in variant of SetTreatmentCardData: raw key plus '.xml' in the patientsignin
    /// folder, old file removed first, true only after a non-empty XML write.
    /// </summary>
    public Boolean SetPatientSignInData<T>(string key, T data) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.PatientSignInCacheDir, fname);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
          Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
        }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          File.WriteAllText(dataCacheFilePath, Xml);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Reads &lt;key&gt;.xml from the patientsignin folder; missing or empty files give new T(),
    /// and a failed read deletes the file.
    /// </summary>
    public T GetPatientSignInData<T>(string key) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.PatientSignInCacheDir, fname);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        string Xml = base.GetFileText(dataCacheFilePath);
        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("GetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          Type[] genericTypes = null;
          if (typeof(T).GetTypeInfo().IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
          {
            Type genericType = typeof(T).GenericTypeArguments[0];
            genericTypes = new Type[] { genericType };
          }

          t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml, genericTypes);
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Removes the patientsignin folder recursively; the getter recreates it first, so success is
    /// reported whenever server caching is on and the delete completes.
    /// </summary>
    public Boolean ClearPatientSignInCache()
    {
      Boolean bRet = false;

      try
      {
        string cacheDir = this.PatientSignInCacheDir;
        if (!string.IsNullOrEmpty(cacheDir) && Directory.Exists(cacheDir))
        {
          Directory.Delete(cacheDir, true);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Folder 'patientimagecapture' under the server cache folder, created on demand; empty when
    /// server caching is off or creation fails.
    /// </summary>
    private string PatientImageCaptureCacheDir
    {
      get
      {
        string patientImageCaptureCacheDir = string.Empty;
        try
        {
          if (base.UseCache(FileCache.CacheScope.Server))
          {
            string serverCacheDir = this.GetCacheDir(FileCache.CacheScope.Server);

            patientImageCaptureCacheDir = Path.Combine(serverCacheDir, "patientimagecapture");
            if (!Directory.Exists(patientImageCaptureCacheDir))
            {
              Directory.CreateDirectory(patientImageCaptureCacheDir);
            }
          }
        }
        catch (Exception ex)
        {
          ExceptionHandler.HandleException(ex, true);
        }

        return patientImageCaptureCacheDir;
      }
    }

    /// <summary>
    /// Stores T as plain XML at &lt;key&gt;.xml in the patientimagecapture folder, with the same
    /// delete-then-write rule as the other Set methods.
    /// </summary>
    public Boolean SetPatientImageCaptureData<T>(string key, T data) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.PatientImageCaptureCacheDir, fname);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
          Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
        }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          File.WriteAllText(dataCacheFilePath, Xml);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Reads and deserializes &lt;key&gt;.xml from the patientimagecapture folder, returning new
    /// T() when absent, empty or unreadable; an unreadable file is deleted.
    /// </summary>
    public T GetPatientImageCaptureData<T>(string key) where T : new()
    {
      string fname = key + ".xml";
      string dataCacheFilePath = Path.Combine(this.PatientImageCaptureCacheDir, fname);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        string Xml = base.GetFileText(dataCacheFilePath);
        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("GetData Key: {0}, Xml: {1}", new object[] { key, Xml });
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          Type[] genericTypes = null;
          if (typeof(T).GetTypeInfo().IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
          {
            Type genericType = typeof(T).GenericTypeArguments[0];
            genericTypes = new Type[] { genericType };
          }

          t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml, genericTypes);
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Recursively deletes the patientimagecapture folder; a later access through the getter
    /// recreates it.
    /// </summary>
    public Boolean ClearPatientImageCaptureCache()
    {
      Boolean bRet = false;

      try
      {
        string cacheDir = this.PatientImageCaptureCacheDir;
        if (!string.IsNullOrEmpty(cacheDir) && Directory.Exists(cacheDir))
        {
          Directory.Delete(cacheDir, true);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Returns the per-patient image folder images/&lt;patOtherID&gt;, creating it. With an empty
    /// ID the shared images folder itself is returned, and when the images folder is unavailable
    /// the result is an empty string.
    /// </summary>
    private string PatientImageCacheDir(string patOtherID)
    {
      string patientImageCacheDir = this.ImageCacheDir;
      try
      {
        if (!string.IsNullOrEmpty(patientImageCacheDir) && !string.IsNullOrEmpty(patOtherID))
        {
          patientImageCacheDir = Path.Combine(patientImageCacheDir, patOtherID);
          if (!Directory.Exists(patientImageCacheDir))
          {
            Directory.CreateDirectory(patientImageCacheDir);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return patientImageCacheDir;
    }

    /// <summary>
    /// Inserts the size before the extension: FileName 'scan.jpg' with width 200 and height 150
    /// gives 'scan_200_150.jpg', so each size of an image is cached as its own file.
    /// </summary>
    private string GetImageCacheFileName(IImageInfo2 imageInfo, int width, int height)
    {
      return Path.GetFileNameWithoutExtension(imageInfo.FileName) + "_" + width.ToString() + "_" + height.ToString() + Path.GetExtension(imageInfo.FileName);
    }

    /// <summary>
    /// Removes the cached copy of one image at one size; true only if that file existed and was
    /// deleted.
    /// </summary>
    public Boolean DeleteImageFile(IImageInfo2 imageInfo, int width, int height)
    {
      Boolean bRet = false;
      String fileName = GetImageCacheFileName(imageInfo, width, height);

      try
      {
        if (base.UseCache(FileCache.CacheScope.Server))
        {
          string fullFilePath = Path.Combine(this.PatientImageCacheDir(imageInfo.PatientOtherID), fileName);
          if (File.Exists(fullFilePath))
          {
            File.Delete(fullFilePath);
            bRet = true;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Removes every file in the patient's image folder whose extension matches that of filename,
    /// compared after ToLower; the rest of filename is not used. For 'x.JPG', every '.jpg' file
    /// there goes. Returns true when at least one file was deleted.
    /// </summary>
    public Boolean DeleteImageFile(string patOtherId, string filename)
    {
      Boolean bRet = false;
      try
      {
        if (base.UseCache(FileCache.CacheScope.Server))
        {
          // With an empty patOtherId this resolves to the shared images folder, so matching files
          // there are removed.
          string dir = this.PatientImageCacheDir(patOtherId);
          String targetExt = Path.GetExtension(filename).ToLower();
          String[] files = Directory.GetFiles(dir);
          foreach (String f in files)
          {
            if (Path.GetExtension(f).ToLower().Equals(targetExt))
            {
              if (File.Exists(f))
              {
                File.Delete(f);
                bRet = true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Returns decrypted image bytes from the per-size cache file, or null when caching is off, the
    /// file is absent or empty, or any step throws.
    /// </summary>
    public byte[] GetImageFile(IImageInfo2 imageInfo, int width, int height)
    {
      byte[] ImageData = null;
      String fileName = GetImageCacheFileName(imageInfo, width, height);

      try
      {
        if (base.UseCache(FileCache.CacheScope.Server))
        {
          string fullFilePath = Path.Combine(this.PatientImageCacheDir(imageInfo.PatientOtherID), fileName);
          if (File.Exists(fullFilePath))
          {
            ImageData = File.ReadAllBytes(fullFilePath);
          }

          if ((ImageData != null) && (ImageData.Length > 0))
          {
            OceanCrypto oceanCrypto = new OceanCrypto(this._Ocean);
            // If decryption throws, the handler runs and null is returned.
            ImageData = oceanCrypto.DecryptData(ImageData);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        ImageData = null;
      }

      return ImageData;
    }


    /// <summary>
    /// Deletes the patient's image folder. Directory.Delete without the recursive flag throws when
    /// the folder still holds files; the handler then runs and false is returned, so cached images
    /// must be removed before this call.
    /// </summary>
    public bool DeleteImageDirectory(string patOtherId)
    {
      Boolean bRet = false;

      try
      {
        if (base.UseCache(FileCache.CacheScope.Server))
        {
          // Resolving the folder also creates it, and with an empty patOtherId it is the images
          // folder itself.
          string dir = this.PatientImageCacheDir(patOtherId);
          if (Directory.Exists(dir))
          {
            Directory.Delete(dir);
            bRet = true;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Returns the 'temp' folder under the scope's cache folder, or an empty string when caching is
    /// off for that scope or an error occurs. The first time it creates the folder, it moves every
    /// file from the sibling 'data' folder into it; later calls find the folder and skip the move.
    /// </summary>
    private string TempCacheDir(CacheScope scope)
    {
      string tempCacheDir = string.Empty;
      try
      {
        if (base.UseCache(scope))
        {
          string cacheDir = this.GetCacheDir(scope);
          tempCacheDir = Path.Combine(cacheDir, "temp");
          if (!Directory.Exists(tempCacheDir))
          {
            Directory.CreateDirectory(tempCacheDir);

            // Move any cached data to the temp directory                   
            string dataDir = Path.Combine(cacheDir, "data");
            if (Directory.Exists(dataDir))
            {
              var files = Directory.GetFiles(dataDir);
              foreach (var file in files)
              {
                // Files whose path contains 'pcs.xml' stay in the data folder.
                if (file.Contains("pcs.xml"))
                  continue;

                Debug.WriteLine("Data File Name = {0}", new object[] { file });
                string filename = System.IO.Path.GetFileName(file);
                string destPath = System.IO.Path.Combine(new string[] { tempCacheDir, filename });
                // Copy with overwrite followed by delete acts as a move that replaces any
                // same-named temp file.
                File.Copy(file, destPath, true);
                File.Delete(file);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return tempCacheDir;
    }

    /// <summary>
    /// Reads a temp XML record into T; new T() when absent or empty, and a failed read deletes the
    /// file.
    /// </summary>
    public T GetTempData<T>(CacheScope scope, string key) where T : new()
    {
      string dataCacheFilePath = GetTempDataCacheFilePath(scope, key);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        // Temp records are XML. Unlike GetData, no List element type is passed to the
        // deserializer.
        string Xml = base.GetFileText(dataCacheFilePath);
        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("GetData Key: {0}, Json: {1}", new object[] { key, Xml });
        }

        if (!string.IsNullOrEmpty(Xml))
        {
            t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml);
          }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Writes T as XML to the temp folder, removing the previous file first; null data or empty XML
    /// leave no file and return false.
    /// </summary>
    public Boolean SetTempData<T>(CacheScope scope, string key, T data) where T : new()
    {
      string dataCacheFilePath = GetTempDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
            Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
          }

        if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
        {
          Debug.WriteLine("SetData Key: {0}, Json: {1}", new object[] { key, Xml });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }

        if (!string.IsNullOrEmpty(Xml))
        {
          File.WriteAllText(dataCacheFilePath, Xml);
          bRet = true;
        }

      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Deletes one temp file; true only if it existed and the delete succeeded.
    /// </summary>
    public Boolean DeleteTempData(CacheScope scope, string key)
    {
      string dataCacheFilePath = GetTempDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Encrypted temp read: bytes are decrypted with a fresh OceanCrypto, decoded as UTF-8 and
    /// deserialized without a List element type. Absent or empty data yields new T(); any failure
    /// deletes the file.
    /// </summary>
    public T GetEncryptedTempData<T>(CacheScope scope, string key) where T : new()
    {
      string dataCacheFilePath = GetTempDataCacheFilePath(scope, key);
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      T t = Activator.CreateInstance<T>();
      try
      {
        byte[] encryptedData = base.GetFileBinary(dataCacheFilePath);
        if ((encryptedData != null) && (encryptedData.Length > 0))
        {
          OceanCrypto oCrypto = new OceanCrypto(this._Ocean);
          encryptedData = oCrypto.DecryptData(encryptedData);
          if ((encryptedData != null) && (encryptedData.Length > 0))
          {
            string Xml = Encoding.UTF8.GetString(encryptedData, 0, encryptedData.Length);
            if (!string.IsNullOrEmpty(Xml) && Xml.Length <= 1000)
            {
              Debug.WriteLine("GetEncryptedTempData Key: {0}", new object[] { key });
            }

            if (!string.IsNullOrEmpty(Xml))
            {
                t = SerializationHelpers.DeserializeObjectFromXmlString<T>(Xml);
              }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
      }

      return t;
    }

    /// <summary>
    /// Encrypted temp write: XML is UTF-8 encoded, encrypted and written as bytes after the old
    /// file is removed; true only when encryption produced a non-empty result and the write
    /// finished.
    /// </summary>
    public Boolean SetEncryptedTempData<T>(CacheScope scope, string key, T data) where T : new()
    {
      string dataCacheFilePath = GetTempDataCacheFilePath(scope, key);
      Boolean bRet = false;
      key = this.GetValidFileName(key.ToLower());
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Invalid key specified.");
      }

      try
      {
        string Xml = string.Empty;
        if (data != null)
        {
            Xml = SerializationHelpers.SerializeObjectToXmlString(data, false);
          }

        // Only the key is logged; unlike the other writers, an empty payload is logged too.
        if (Xml.Length <= 1000)
        {
          Debug.WriteLine("SetEncryptedData Key: {0}", new object[] { key });
        }
        
        if (File.Exists(dataCacheFilePath))
        {
          File.Delete(dataCacheFilePath);
        }
        
        if (!string.IsNullOrEmpty(Xml))
        {
          byte[] toBeEncrypted = Encoding.UTF8.GetBytes(Xml);
          OceanCrypto oCrypto = new OceanCrypto(this._Ocean);
          toBeEncrypted = oCrypto.EncryptData(toBeEncrypted);
          if ((toBeEncrypted != null) && (toBeEncrypted.Length > 0))
          {
            File.WriteAllBytes(dataCacheFilePath, toBeEncrypted);
            toBeEncrypted = null;
            bRet = true;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Recursively deletes the scope's temp folder. If it did not exist yet, TempCacheDir first
    /// creates it and moves the data-folder files into it, so those files are deleted as well.
    /// </summary>
    public Boolean ClearTempCache(CacheScope scope)
    {
      Boolean bRet = false;

      try
      {
        string cacheDir = this.TempCacheDir(scope);
        if (!string.IsNullOrEmpty(cacheDir) && Directory.Exists(cacheDir))
        {
          Directory.Delete(cacheDir, true);
          bRet = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return bRet;
    }

    /// <summary>
    /// Maps a scope to a folder under CacheRootDir, creating each level. Application gives
    /// &lt;root&gt;/shared; Server gives &lt;root&gt;/servers/&lt;ActivationKey&gt;, so key 'ABC'
    /// yields &lt;root&gt;/servers/ABC. Every other case, including an empty root, a missing server
    /// or key, or another scope, returns an empty string.
    /// </summary>
    public override string GetCacheDir(CacheScope scope)
    {
      string cacheDir = string.Empty;
      try
      {
        if (!string.IsNullOrEmpty(this.CacheRootDir))
        {
          if (!Directory.Exists(this.CacheRootDir))
          {
            Directory.CreateDirectory(this.CacheRootDir);
          }

          if (scope != CacheScope.Application)
          {
            // The server folder is named by ActivationKey, not ServerID, so a server without a key
            // gets no server folder and an empty path.
            if (scope == CacheScope.Server && this._Ocean.Server != null && !string.IsNullOrEmpty(this._Ocean.Server.ActivationKey))
            {
              if (!Directory.Exists(this.CacheRootDir))
              {
                Directory.CreateDirectory(this.CacheRootDir);
              }

              cacheDir = Path.Combine(this.CacheRootDir, "servers");
              if (!Directory.Exists(cacheDir))
              {
                Directory.CreateDirectory(cacheDir);
              }

              cacheDir = Path.Combine(cacheDir, this._Ocean.Server.ActivationKey);
              if (!Directory.Exists(cacheDir))
              {
                Directory.CreateDirectory(cacheDir);
              }
            }
          }
          else
          {
            // Application scope resolves to one folder used by all servers.
            cacheDir = Path.Combine(this.CacheRootDir, "shared");
            if (!Directory.Exists(cacheDir))
            {
              Directory.CreateDirectory(cacheDir);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return cacheDir;
    }

    /// <summary>
    /// Private so that instances come only from GetInstance; the base class receives the directory
    /// and file manager.
    /// </summary>
    private OceanFileCache(string cacheDirectory, OceanBase ocean, FileManager fmgr) : base(cacheDirectory, fmgr)
    {
      this._Ocean = ocean;
    }

    /// <summary>
    /// Returns the cache for ocean.Server.ServerID, creating and storing it on first request. A
    /// null ocean gives null; if ocean.Server is null the thrown exception is handled and null is
    /// returned. A stored instance keeps the directory, file manager and Ocean object it was first
    /// built with.
    /// </summary>
    public static OceanFileCache GetInstance(string cacheDirectory, OceanBase ocean, FileManager fmgr)
    {
      OceanFileCache instance = null;
      try
      {
        if (ocean == null)
        {
          return instance;
        }

        if (_Instances == null)
        {
          _Instances = new Dictionary<string, OceanFileCache>();
        }

        // Lookup is by ServerID only, so two Ocean objects for the same server share one cache.
        if (!_Instances.ContainsKey(ocean.Server.ServerID))
        {
          instance = new OceanFileCache(cacheDirectory, ocean, fmgr);
          _Instances.Add(ocean.Server.ServerID, instance);
        }
        else
        {
          instance = _Instances[ocean.Server.ServerID];
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return instance;
    }
  }
}
