/*
 * Downloads and uploads document files and lists the documents shared to an entity, over the Ocean
 * connection passed to the constructor. In server sessions file bytes are encrypted or decrypted
 * whole with OceanCrypto, and the text fields in listings arrive Base64-encrypted. Other sessions
 * send and receive them unchanged. Upload replies are parsed as JSON in both session types, while
 * the listing reply is XML or JSON depending on the session. Failures go to
 * ExceptionHandler.HandleException, after which the method returns null or its partly built list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Documents;
using MineVik.Utility;

namespace MineVik.Data.Ocean
{
    public class DocumentsProxy : ProxyBase
    {
        public DocumentsProxy(OceanBase ocean)
            : base(ocean)
        {
        }


        /// <summary>
        /// Returns the raw bytes of one file, or null after a handled failure. A null or empty
        /// download is returned as it is, without any attempt to decrypt it.
        /// </summary>
        public byte[] GetDocument(string recordType, string recordID, string filePath, OceanProgressCallback progressCallback)
        {
            byte[] fileData = null;

            try
            {
                string URISuffixString = @"/Documents/GetDocument?recordType={recordType}&recordID={recordID}&filePath={filePath}";

                URISuffixString = ReplaceValue(URISuffixString, "recordType", recordType);
                URISuffixString = ReplaceValue(URISuffixString, "recordID", recordID);
                URISuffixString = ReplaceValue(URISuffixString, "filePath", filePath);

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                fileData = Ocean.GetResponseBinary(iri, progressCallback);

                if (fileData != null && fileData.Length > 0 && Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);

                    fileData = crypto.DecryptData(fileData);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return fileData;
        }

        /// <summary>
        /// Uploads a file that is not shared and returns the server's RequestResponse. The crypto
        /// object is created in every session but is used only in server sessions.
        /// </summary>
        public RequestResponse UploadDocumentFile(string entityId, string entityType, string filePath, bool overWriteFile, byte[] fileData)
        {
            RequestResponse requestResponse = null;

            try
            {
                OceanCrypto crypto = new OceanCrypto(Ocean);

                string URISuffixString = @"/Documents/UploadNotSharedEntityDocument?entityId={entityId}&entityType={entityType}&filePath={filePath}&overWriteFile={overWriteFile}";

                // The entity ID is upper-cased before it is sent. A null ID throws here, and the
                // method returns null after the failure is handled.
                URISuffixString = ReplaceValue(URISuffixString, "entityId", entityId.ToUpper());
                URISuffixString = ReplaceValue(URISuffixString, "entityType", entityType);
                // In server sessions the file path is encrypted and Base64-encoded before it goes
                // into the query string, while the other values are sent as given.
                URISuffixString = ReplaceValue(URISuffixString, "filePath", Ocean.IsOceanServerSession() ? crypto.EncryptBase64DataString(filePath) : filePath);
                // bool.ToString produces "True" or "False".
                URISuffixString = ReplaceValue(URISuffixString, "overWriteFile", overWriteFile.ToString());

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                byte[] fileDataEncrypted = Ocean.IsOceanServerSession() ? crypto.EncryptData(fileData) : fileData;

                // Uploads pass OceanBase.DEFAULT_TIMEOUT instead of a progress callback.
                string data = Ocean.GetResponseString(iri, fileDataEncrypted, OceanBase.DEFAULT_TIMEOUT);

                // The reply is read as JSON whatever the session type.
                requestResponse = JsonConvert.DeserializeObject<RequestResponse>(data);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return requestResponse;
        }

        /// <summary>
        /// Uploads a file against a document share, using a different route from
        /// UploadDocumentFile. The entity ID is sent as given and the file name is not encrypted,
        /// though the file bytes are encrypted in server sessions.
        /// </summary>
        public RequestResponse UploadEntityDocument(string entityId, string fileName, string documentShareId, bool overWriteFile, byte[] fileData)
        {
            RequestResponse requestResponse = null;

            try
            {
                OceanCrypto crypto = new OceanCrypto(Ocean);

                string URISuffixString = @"/MyOrtho/UploadEntityDocument?entityId={entityId}&fileName={fileName}&documentShareId={documentShareId}&overWriteFile={overWriteFile}";

                URISuffixString = ReplaceValue(URISuffixString, "entityId", entityId);
                URISuffixString = ReplaceValue(URISuffixString, "fileName", fileName);
                URISuffixString = ReplaceValue(URISuffixString, "documentShareId", documentShareId);
                URISuffixString = ReplaceValue(URISuffixString, "overWriteFile", overWriteFile.ToString());

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                byte[] fileDataEncrypted = Ocean.IsOceanServerSession() ? crypto.EncryptData(fileData) : fileData;

                string data = Ocean.GetResponseString(iri, fileDataEncrypted, OceanBase.DEFAULT_TIMEOUT);

                requestResponse = JsonConvert.DeserializeObject<RequestResponse>(data);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return requestResponse;
        }

        /// <summary>
        /// Lists the documents shared to the given entity ID. On the XML path, FileName,
        /// OwnerIndexName and OwnerName are decrypted in place when they are non-empty. On the JSON
        /// path the list is used as received, and an empty response returns the empty list created
        /// below.
        /// </summary>
        public List<DocumentInfo> GetDocumentsByPatientId(string entitySharedToID, OceanProgressCallback progress)
        {
            List<DocumentInfo> documents = new List<DocumentInfo>();

            try
            {
                string URISuffixString = @"/Documents/GetSharedDocumentInfoList?entitySharedToID={entitySharedToID}";

                URISuffixString = ReplaceValue(URISuffixString, "entitySharedToID", entitySharedToID);

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                string data = Ocean.GetResponseString(iri, progress);

                if (!string.IsNullOrEmpty(data))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(Ocean);

                        documents.AddRange(SerializationHelpers.DeserializeObjectFromXmlString<List<DocumentInfo>>(data));

                        foreach (DocumentInfo document in documents)
                        {
                            if (!string.IsNullOrEmpty(document.FileName))
                            {
                                document.FileName = crypto.DecryptBase64DataString(document.FileName);
                            }

                            if (!string.IsNullOrEmpty(document.OwnerIndexName))
                            {
                                document.OwnerIndexName = crypto.DecryptBase64DataString(document.OwnerIndexName);
                            }

                            if (!string.IsNullOrEmpty(document.OwnerName))
                            {
                                document.OwnerName = crypto.DecryptBase64DataString(document.OwnerName);
                            }
                        }

                        // Returning here stops the decrypted list from being replaced by the JSON
                        // parse below.
                        return documents;
                    }

                    documents = JsonConvert.DeserializeObject<List<DocumentInfo>>(data);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return documents;
        }
    }
}
