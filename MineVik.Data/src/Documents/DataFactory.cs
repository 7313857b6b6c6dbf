/*
 * Fetches, lists and uploads entity documents through document and command proxies built from an
 * OceanBase connection. It also maps entity types to the record-type codes those calls send. Each
 * synchronous method creates its own proxy, catches any exception and passes it to
 * ExceptionHandler. Instead of throwing, it returns a fallback value: an empty string, an empty
 * list or null, depending on the method. Each Async variant queues its synchronous counterpart on
 * the thread pool and hands the result, wrapped in an OceanAsyncResult, to the caller's callback
 * on that pool thread.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.Data.Ocean;
using MineVik.Data.Core;
using MineVik.Utility;
using MineVik.Utility.IO;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core.Documents;
using MineVik.DataModel.Documents;

namespace MineVik.Data.Documents
{
    /// <summary>
    /// Every member shown is static and there are no fields, so concurrent calls share no in-memory
    /// state; the only thing they share is the server cache Temp folder used by
    /// GetDocumentItemFile.
    /// </summary>
    public class DataFactory
    {
        #region Methods
        /// <summary>
        /// The downloaded path, or an empty string on failure, reaches callback on a pool thread;
        /// callback is invoked without a null check, so callers must supply one.
        /// </summary>
        public static void GetDocumentItemFileAsync(OceanBase ocean, IDocumentItem item,
            OceanFileCache cache, OceanAsyncCallback<String> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
                {
                    OceanAsyncResult<String> asyncResult = new OceanAsyncResult<String>(DataFactory.GetDocumentItemFile(ocean, item, cache));
                    callback(asyncResult);
                }
            );
        }

        /// <summary>
        /// Same as the overload above, except that progressCallback is forwarded to
        /// DocumentsProxy.GetDocument.
        /// </summary>
        public static void GetDocumentItemFileAsync(OceanBase ocean, IDocumentItem item,
            OceanFileCache cache, OceanAsyncCallback<String> callback, OceanProgressCallback progressCallback)
        {
            ThreadPool.QueueUserWorkItem(() => 
                {
                    OceanAsyncResult<String> asyncResult = new OceanAsyncResult<String>(DataFactory.GetDocumentItemFile(ocean, item, cache, progressCallback));
                    callback(asyncResult);
                }
            );
        }

        public static String GetDocumentItemFile(OceanBase ocean, IDocumentItem item,
            OceanFileCache cache)
        {
            // The cast makes the null argument bind to the four-argument overload, so downloads
            // made through this overload report no progress.
            return DataFactory.GetDocumentItemFile(ocean, item, cache, null as OceanProgressCallback);
        }

        public static String GetDocumentItemFile(OceanBase ocean, IDocumentItem item,
            OceanFileCache cache, OceanProgressCallback progressCallback)
        {
            // Stays empty unless bytes were actually written, so an empty string covers both
            // failure and no-content for callers.
            String tmpFile = String.Empty;
            try
            {
                DocumentsProxy proxy = new DocumentsProxy(ocean);
                // The entity type becomes a record code, such as "PAT" for Patient; an unmapped
                // type yields an empty code that is still sent.
                String strEntityType = DataFactory.GetRecordType(item.EntityType);
                // The document is requested by record code, entity id and the item's Path.
                Byte[] imageData = proxy.GetDocument(strEntityType, item.EntityID, item.Path, progressCallback);

                // Downloads go into a "Temp" folder under this server's cache directory.
                String tmpDir = Path.Combine(cache.GetCacheDir(Core.FileCache.CacheScope.Server), "Temp");
                if (!Directory.Exists(tmpDir)) Directory.CreateDirectory(tmpDir);
                // Every file already in Temp is deleted before the new one is written, so a path
                // returned by an earlier call no longer exists after the next download; the
                // clearing happens even when the new download turns out empty.
                foreach (String file in Directory.GetFiles(tmpDir))
                {
                    File.Delete(file);
                }

                // A new GUID in "N" format (32 hex digits, no hyphens) makes the name unique, and
                // only the extension of item.Name is kept: "scan.pdf" becomes "<32 hex
                // digits>.pdf", and a name without an extension gives a file with none.
                String filePath = Path.Combine(tmpDir, Guid.NewGuid().ToString("N") + Path.GetExtension(item.Name));
                // Null or zero-length data writes no file and leaves the result empty.
                if (imageData != null && imageData.Length > 0)
                {
                    File.WriteAllBytes(filePath, imageData);
                    tmpFile = filePath;
                }
            }
            catch (Exception ex)
            {
                // Proxy and file-system errors both end here; tmpFile is only set after the write
                // completes, so a failed write still returns an empty string.
                ExceptionHandler.HandleException(ex, true);
            }
            return tmpFile;
        }

        /// <summary>
        /// Maps an entity type to the record-type code the document and command calls take; for
        /// example, Doctor gives "DOC" and NonUser gives "EMPL", which differs from Employee's
        /// "EMP". Any value without a case returns an empty string.
        /// </summary>
        public static string GetRecordType(enumEntityType entityType)
        {
            string entityTypeCode = string.Empty;

            switch (entityType)
            {
                case enumEntityType.Patient:
                    entityTypeCode = "PAT";
                    break;
                case enumEntityType.BillingParty:
                    entityTypeCode = "BP";
                    break;
                case enumEntityType.Doctor:
                    entityTypeCode = "DOC";
                    break;
                case enumEntityType.Employee:
                    entityTypeCode = "EMP";
                    break;
                case enumEntityType.Insurance:
                    entityTypeCode = "INS";
                    break;
                case enumEntityType.Location:
                    entityTypeCode = "LOC";
                    break;
                case enumEntityType.NonUser:
                    entityTypeCode = "EMPL";
                    break;
                case enumEntityType.Person:
                    entityTypeCode = "PERS";
                    break;
                case enumEntityType.School:
                    entityTypeCode = "SCHOOL";
                    break;
                case enumEntityType.Other:
                    entityTypeCode = "OTHER";
                    break;
                case enumEntityType.AddressBook:
                    entityTypeCode = "ABOOK";
                    break;
            }

            return entityTypeCode;
        }


        /// <summary>
        /// Get the document items in a folder of an entity
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="entityID"></param>
        /// <param name="entityType"></param>
        /// <param name="path"></param>
        /// <param name="callback"></param>
        public static void GetDocumentItemsAsync(OceanBase ocean
            , string entityID, enumEntityType entityType, string path
            , OceanAsyncCallback<List<IDocumentItem>> callback)
        {
            // Unlike GetDocumentsByPatientIdAsync2, callback is called directly, with no null
            // check and no finally block.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IDocumentItem>> asyncResult = new OceanAsyncResult<List<IDocumentItem>>(DataFactory.GetDocumentItems(ocean, entityID, entityType, path));
                    callback(asyncResult);
            }
            );
        }

        /// <summary>
        /// Get the document items in a folder of an entity
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="entityID"></param>
        /// <param name="entityType"></param>
        /// <param name="path"></param>
        public static List<IDocumentItem> GetDocumentItems(OceanBase ocean
            , string entityID, enumEntityType entityType, string path)
        {
            // Created before the try so callers always get a list: it is empty after a null
            // recordset or an early error, and holds the rows read so far if an exception occurs
            // inside the loop.
            List<IDocumentItem> documents = new List<IDocumentItem>();
            try
            {
                // Get Document list
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                
                // The Doc_DocumentBrowserDir select takes three named parameters: Path, RecordID
                // and RecordType, the last one coming from GetRecordType.
                CmdParams cmdParams = new CmdParams();
                CmdParam cmdParam = new CmdParam();
                cmdParam.Name = "Path";
                cmdParam.Value = path;
                cmdParams.Add(cmdParam);
                cmdParam = new CmdParam();
                cmdParam.Name = "RecordID";
                cmdParam.Value = entityID;
                cmdParams.Add(cmdParam);
                cmdParam = new CmdParam();
                cmdParam.Name = "RecordType";
                string recordType = GetRecordType(entityType);
                cmdParam.Value = recordType;
                cmdParams.Add(cmdParam);

                Recordset rst = proxy.ExecuteSelectCommand(enumSelectCommandType.Doc_DocumentBrowserDir, cmdParams);
                // A null recordset is not an error; the method simply returns the empty list.
                if (rst != null)
                {
                    while (!rst.EOF)
                    {
                        // EntityID and EntityType come from the arguments, not the recordset. Each
                        // column is read only if present, so a missing column leaves the factory
                        // default for that property.
                        IDocumentItem item = DataModelFactory.GetDocumentItem();
                        item.EntityID = entityID;
                        item.EntityType = entityType;
                        if (rst.ContainsColumn("Type")) item.Type = rst["Type"].ValueString;
                        if (rst.ContainsColumn("Path")) item.Path = rst["Path"].ValueString;
                        if (rst.ContainsColumn("Name")) item.Name = rst["Name"].ValueString;
                        if (rst.ContainsColumn("DocShareID")) item.DocumentShareID = rst["DocShareID"].ValueString;
                        if (rst.ContainsColumn("FileSize")) item.FileSize = rst["FileSize"].ValueInt64;

                        documents.Add(item);
                        rst.MoveNext();
                    }

                    rst.Close();
                    rst.Dispose();
                    rst = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return documents;
        }

        /// <summary>
        /// Get document list of a patient
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="patient_id"></param>
        /// <param name="callback"></param>
        /// <param name="progress"></param>
        public static void GetDocumentsByPatientIdAsync2(OceanBase ocean, string patient_id
            , OceanAsyncCallback<List<DocumentInfo>> callback
            , OceanProgressCallback progress)
        {
            // The finally block ensures callback runs even if building the result throws, in which
            // case it receives null; a null callback is skipped.
            ThreadPool.QueueUserWorkItem(() =>
                {
                    OceanAsyncResult<List<DocumentInfo>> asyncResult = null;
                    try
                    {
                        asyncResult = new OceanAsyncResult<List<DocumentInfo>>(DataFactory.GetDocumentsByPatientId2(ocean, patient_id, progress));
                    }
                    finally
                    {
                        if (callback != null) callback(asyncResult);
                    }
                }
            );
        }

        /// <summary>
        /// Get document list of a patient
        /// </summary>
        /// <param name="ocean"></param>
        /// <param name="entityID"></param>
        /// <param name="progress"></param>
        public static List<DocumentInfo> GetDocumentsByPatientId2(OceanBase ocean, string entityID,
            OceanProgressCallback progress)
        {
            // Stays null when the proxy call throws, so unlike GetDocumentItems this method
            // returns null, not an empty list, on failure.
            List<DocumentInfo> documents = null;
            try
            {
                // Get Document list
                DocumentsProxy proxy = new DocumentsProxy(ocean);
                documents = proxy.GetDocumentsByPatientId(entityID, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return documents;
        }



        public static void UploadDocumentFileAsync(OceanBase ocean, String entityId, String entityType, String filePath,
            bool overWriteFile, Byte[] fileData, OceanAsyncCallback<RequestResponse> callback)
        {
            // callback is called directly, without a null check.
            ThreadPool.QueueUserWorkItem(() => 
                {
                    OceanAsyncResult<RequestResponse> asyncResult = new OceanAsyncResult<RequestResponse>(UploadDocumentFile(ocean, entityId, entityType, filePath, overWriteFile, fileData));
                    callback(asyncResult);
                }
            );
        }

        public static RequestResponse UploadDocumentFile(OceanBase ocean, String entityId, String entityType, String filePath,
            bool overWriteFile, Byte[] fileData)
        {
            // Null signals failure; otherwise it holds whatever RequestResponse the proxy
            // returned.
            RequestResponse response = null;
            try
            {
                DocumentsProxy proxy = new DocumentsProxy(ocean);
                response = proxy.UploadDocumentFile(entityId, entityType, filePath, overWriteFile, fileData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }

        public static void UploadEntityDocumentAsync(OceanBase ocean, String entityId, String fileName, String documentShareId,
            bool overWriteFile, Byte[] fileData, OceanAsyncCallback<RequestResponse> callback)
        {
            // The callback, if set, runs in the finally block and receives null if constructing
            // the result throws.
            ThreadPool.QueueUserWorkItem(() =>
                {
                    OceanAsyncResult<RequestResponse> asyncResult = null;
                    try
                    {
                        asyncResult = new OceanAsyncResult<RequestResponse>(UploadEntityDocument(ocean, entityId, fileName, documentShareId, overWriteFile, fileData));
                    }
                    finally
                    {
                        if(callback != null) callback(asyncResult);
                    }
                }
            );
        }

        /// <summary>
        /// Uploads by documentShareId and fileName rather than by entity type and path; failures go
        /// to ExceptionHandler and null is returned.
        /// </summary>
        public static RequestResponse UploadEntityDocument(OceanBase ocean, String entityId, String fileName, String documentShareId,
            bool overWriteFile, Byte[] fileData)
        {
            RequestResponse response = null;
            try
            {
                DocumentsProxy proxy = new DocumentsProxy(ocean);
                response = proxy.UploadEntityDocument(entityId, fileName, documentShareId, overWriteFile, fileData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        #endregion
    }
}
