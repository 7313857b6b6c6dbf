/*
 * Wraps the server's /Images endpoints for the client, covering image layouts, single and batched
 * image bytes, ceph data and measurements, per-timepoint image info, entity, treatment-card and
 * signature images, capture sequences, descriptors and timepoints. Each method appends an endpoint
 * path to the Ocean base URL and sends the request through the shared Ocean session object. Most
 * methods pick XML or JSON by IsOceanServerSession, and in server sessions image bytes pass
 * through OceanCrypto: downloads are decrypted and uploads are encrypted first. Every public
 * method catches its own exceptions, reports them to ExceptionHandler and returns its starting
 * default, such as an empty list, null or false.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.XPath;

using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Images;

using MineVik.DataModel.Images;

using Newtonsoft.Json;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Stateless apart from the Ocean session inherited from ProxyBase, so each call builds its own
    /// URL, crypto helper and result and shares nothing with other calls.
    /// </summary>
    public class ImagesProxy : ProxyBase
    {
        //********************************************
        // Public Methods
        //********************************************

        public ImagesProxy(OceanBase ocean)
            : base(ocean)
        {

        }
   
        /// <summary>
        /// Fetches every image layout with a GET that takes no parameters, parsing the response as
        /// XML or JSON according to the session type.
        /// </summary>
        public List<ImageLayout> GetImageLayouts()
        {

            // Starts as an empty list, so a blank response or a caught exception hands the caller
            // an empty list rather than null.
            List<ImageLayout> lret = new List<ImageLayout>();

            try
            {

                //---Uri---
                string page = "/Images/GetImageLayouts";
                // The page path is appended to the string form of BaseURL, so the query text in
                // page becomes part of the final Uri.
                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                // A null or empty response skips all parsing and leaves the list empty.
                if (!String.IsNullOrEmpty(strResponse))
                {
                    // Server sessions exchange XML and other sessions exchange JSON; most of the
                    // methods below branch on this same check.
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument lstArrOfDocs = XDocument.Parse(strResponse);
                        XElement lstArrOfRoot = lstArrOfDocs.Root;
                        // Descendants() yields elements at every depth, not only the root's direct
                        // children, and ToList takes the set before any element is deserialized.
                        IEnumerable<XElement> lstElem = lstArrOfRoot.Descendants().ToList();
                        foreach (XElement element in lstElem)
                        {
                            ImageLayout obj = SerializationHelpers.DeserializeObjectFromXElement<ImageLayout>(element);
                            // Every collected element is passed to the deserializer, and only
                            // non-null results are kept.
                            if (obj != null)
                            {
                                lret.Add(obj);
                            }
                        }
                    }
                    else
                    {
                        // The JSON result replaces the list outright, so a response whose JSON
                        // text is null leaves lret null instead of empty.
                        lret = JsonConvert.DeserializeObject<List<ImageLayout>>(strResponse);
                    }
                }


            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed, and the method then returns whatever
                // lret holds at that moment.
                ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }



        /// <summary>
        /// Downloads one image's bytes for a patient, timepoint code and image type at the
        /// requested size, decrypting them in server sessions; returns null when nothing arrives or
        /// a step throws.
        /// </summary>
        public byte[] GetImage(string patOtherID, short tpCode, int imageType, int width, int height, OceanProgressCallback progressCallback)
        {
            byte[] lret = null;

            try
            {


                //---Uri---
                string page = "/Images/GetImage?patOtherID={patOtherID}&tpCode={tpCode}&imageType={imageType}&width={width}&height={height}";

                // The placeholder names in the template must match the keys passed to
                // ReplaceValue, so renaming a query parameter means changing both.
                page = ReplaceValue(page, "patOtherID", patOtherID);
                // The short timepoint code is widened to int before it goes into the query.
                page = ReplaceValue(page, "tpCode", (int)tpCode);
                page = ReplaceValue(page, "imageType", imageType);
                page = ReplaceValue(page, "width", width);
                page = ReplaceValue(page, "height", height);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                lret = this.Ocean.GetResponseBinary(uri, progressCallback);
                // Null or empty bytes are returned as they came, and only a non-empty payload goes
                // to decryption.
                if (lret != null && lret.Length > 0)
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // A new OceanCrypto reads the session's key and client ID at call time, so
                        // it uses whatever values the session holds now.
                        OceanCrypto crypto = new OceanCrypto(this.Ocean);
                        lret = crypto.DecryptData(lret);
                    }
                }

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }



        /// <summary>
        /// Posts the list of image infos and splits the binary reply into one
        /// IPatientTimepointImage per record, holding the file name and thumbnail bytes.
        /// </summary>
        public List<IPatientTimepointImage> GetImages(string entity_id, List<ImageInfo2> info, int width, int height, OceanProgressCallback progressCallback)
        {
            // One crypto helper is created up front and reused to decrypt every record in the
            // reply.
            OceanCrypto crypto = new OceanCrypto(this.Ocean);

            List<IPatientTimepointImage> lstImages = new List<IPatientTimepointImage>();

            try
            {


                //---Uri---
                string page = "/Images/GetImages?width={width}&height={height}&entityId={entityId}";

                page = ReplaceValue(page, "width", width);
                page = ReplaceValue(page, "height", height);
                page = ReplaceValue(page, "entityId", entity_id);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string postData = string.Empty;
                // In server sessions the body is the info list as XML, with the analysis data
                // taken out and the root element renamed before posting.
                if (this.Ocean.IsOceanServerSession())
                {
                    postData = SerializationHelpers.SerializeObjectToXmlString(info, false);
                    XDocument dox2 = XDocument.Parse(postData);

                    // Every AvailableAnalysis element is removed, wherever it sits in the tree.
                    dox2.Descendants("AvailableAnalysis").Remove();

                    postData = dox2.ToString();
                    // With its children gone, each AvailableAnalyses parent prints as an empty
                    // self-closing tag, and this text replace deletes those tags.
                    postData = postData.Replace("<AvailableAnalyses />", string.Empty);

                    // A plain text replace, so it renames the opening and closing root tags
                    // together and any other text that contains the same name.
                    postData = postData.Replace("ArrayOfImageInfo2", "ImageInfo2List");
                }
                else
                {
                    // The JSON body keeps the full objects, including their analysis data.
                    postData = JsonConvert.SerializeObject(info);
                }

                byte[] lret = this.Ocean.GetResponseBinary(uri, postData, progressCallback);
                // pos is the read cursor into the reply, which is made of records laid end to end.
                int pos = 0;
                if (lret != null && lret.Length > 0)
                {
                    // Each record is a 2-byte count of image bytes, then the file name bytes
                    // ending in a zero byte, then that many image bytes; the loop runs only while
                    // at least 2 bytes remain for the next count.
                    while (pos < lret.Length - 1)
                    {
                        //--get the image length---
                        short fileNameLegth = BitConverter.ToInt16(lret, pos);
                        // BitConverter reads the two bytes in the machine's byte order.
                        pos += 2;

                        //--get the filename--
                        string fileName = string.Empty;
                        // File name bytes are read until a zero byte, and each byte becomes one
                        // char, so the name is read one byte per character.
                        while (lret[pos] != 0/*null terminator*/)
                        {
                            fileName += Convert.ToChar(lret[pos]);
                            pos++;
                        }
                        // Steps past the zero terminator so pos lands on the first image byte.
                        pos++;

                        //--get the image---
                        byte[] image = new byte[fileNameLegth];
                        // If fewer bytes remain than the count, Array.Copy throws; the catch then
                        // returns the records already added to the list.
                        Array.Copy(lret, pos, image, 0, fileNameLegth);
                        // Worked example: a count of 3 with the name "a.jpg" moves pos by 2 + 5 +
                        // 1 + 3 = 11 bytes to the next record.
                        pos += fileNameLegth;

                        //--create the object---
                        IPatientTimepointImage dataObject = DataModelFactory.GetPatientTimepointImage();

                        //--source the properties---
                        dataObject.ImageInfo = DataModelFactory.GetImageInfo2();
                        // FileName is the only ImageInfo field filled from the reply.
                        dataObject.ImageInfo.FileName = fileName;

                        //--add it to the list---
                        lstImages.Add(dataObject);

                        //--decrypt the image if needed---
                        if (this.Ocean.IsOceanServerSession())
                        {
                            
                            // Each record's bytes are decrypted on their own, so every record
                            // carries a separately encrypted payload.
                            dataObject.ThumbImage = crypto.DecryptData(image);

                        }
                        else
                        {
                            // Outside server sessions the bytes are used as they came.
                            dataObject.ThumbImage = image;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            // May hold only part of the records if parsing stopped at an exception.
            return lstImages;

        }

        /// <summary>
        /// Gets the ceph data for one image, identified by the info's patient ID, timepoint code
        /// and image type, and for the named analysis; returns null on an empty reply or failure.
        /// </summary>
        public CephData GetCephDataByImageInfo3(IImageInfo2 info, string analysis_name)
        {
            CephData lret = null;

            try
            {

                //---Uri---
                string page = "/Images/GetImageCephData?patOtherID={patOtherID}&timepointCode={timepointCode}&imageType={imageType}&analysisName={analysisName}";

                page = ReplaceValue(page, "patOtherID", info.PatientOtherID);
                // The timepoint code is cast to int so the query carries its numeric value.
                page = ReplaceValue(page, "timepointCode", (int)info.TimepointCode);
                page = ReplaceValue(page, "imageType", info.ImageType);
                page = ReplaceValue(page, "analysisName", analysis_name);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // The whole reply is one XML document that maps to a single CephData.
                        lret = SerializationHelpers.DeserializeObjectFromXmlString<CephData>(strResponse);

                    }
                    else
                    {
                        // JSON text that is null leaves lret null.
                        lret = JsonConvert.DeserializeObject<CephData>(strResponse);
                    }
                }

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Gets the ceph measurement items for one image and analysis, using the same query keys as
        /// GetCephDataByImageInfo3.
        /// </summary>
        public List<CephMeasurementItem> GetImageCephMeasurements(IImageInfo2 info, string analysis_name)
        {
            List<CephMeasurementItem> lret = new List<CephMeasurementItem>();

            try
            {

                //---Uri---
                string page = "/Images/GetImageCephMeasurements?patOtherID={patOtherID}&timepointCode={timepointCode}&imageType={imageType}&analysisName={analysisName}";

                page = ReplaceValue(page, "patOtherID", info.PatientOtherID);
                page = ReplaceValue(page, "timepointCode", (int)info.TimepointCode);
                page = ReplaceValue(page, "imageType", info.ImageType);
                page = ReplaceValue(page, "analysisName", analysis_name);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument lstArrOfDocs = XDocument.Parse(strResponse);
                        XElement lstArrOfRoot = lstArrOfDocs.Root;
                        // As in GetImageLayouts, elements at every depth are tried and only
                        // non-null results are kept.
                        IEnumerable<XElement> lstElem = lstArrOfRoot.Descendants().ToList();
                        foreach (XElement element in lstElem)
                        {
                            CephMeasurementItem obj = SerializationHelpers.DeserializeObjectFromXElement<CephMeasurementItem>(element);
                            if (obj != null)
                            {
                                lret.Add(obj);
                            }
                        }
                    }
                    else
                    {
                        // Replaces the list, so JSON text that is null gives a null return instead
                        // of an empty list.
                        lret = JsonConvert.DeserializeObject<List<CephMeasurementItem>>(strResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Lists the image infos for a timepoint from the ImageInfo3 endpoint, returning them as
        /// ImageInfo2 objects.
        /// </summary>
        public List<IImageInfo2> GetImageInfo3ByTimePoint(string timePointID)
        {
            List<IImageInfo2> lstImageInfo = new List<IImageInfo2>();
            try
            {

                //---Uri---
                string page = "/Images/GetImageInfo3ByTimePoint?timePointID={timePointID}";

                page = ReplaceValue(page, "timePointID", timePointID);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);

                // Renames ImageInfo3 to ImageInfo2 across the whole reply text, XML tags and JSON
                // alike, so the ImageInfo2 deserializers accept it; any data value containing that
                // text changes too.
                strResponse = strResponse.Replace("ImageInfo3", "ImageInfo2");

                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument lstArrOfDocs = XDocument.Parse(strResponse);
                        XElement lstArrOfRoot = lstArrOfDocs.Root;
                        // Each element, at any depth, is tried as an ImageInfo2 and kept only if
                        // the result is non-null.
                        IEnumerable<XElement> lstElem = lstArrOfRoot.Descendants().ToList();
                        foreach (XElement element in lstElem)
                        {
                            ImageInfo2 obj = SerializationHelpers.DeserializeObjectFromXElement<ImageInfo2>(element);
                            if (obj != null)
                            {
                                lstImageInfo.Add(obj);
                            }
                        }
                    }
                    else
                    {
                        // AddRange throws when the JSON text is null; the catch then leaves the
                        // list empty.
                        lstImageInfo.AddRange(JsonConvert.DeserializeObject<ImageInfo2[]>(strResponse));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return lstImageInfo;
        }

        /// <summary>
        /// Lists the image infos for a timepoint from the older endpoint, parsing them straight
        /// into ImageInfo2 objects with no renaming.
        /// </summary>
        public List<IImageInfo2> GetImageInfoByTimePoint(string timePointID)
        {


            // Stays empty when the reply is blank or a step throws.
            List<IImageInfo2> lret =new List<IImageInfo2>();

            try
            {


                //---Uri---
                string page = "/Images/GetImageInfoByTimePoint?timePointID={timePointID}";

                page = ReplaceValue(page, "timePointID", timePointID);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument lstArrOfDocs = XDocument.Parse(strResponse);
                        XElement lstArrOfRoot = lstArrOfDocs.Root;
                        IEnumerable<XElement> lstElem = lstArrOfRoot.Descendants().ToList();
                        foreach (XElement element in lstElem)
                        {
                            ImageInfo2 obj = SerializationHelpers.DeserializeObjectFromXElement<ImageInfo2>(element);
                            if (obj != null)
                            {
                                lret.Add(obj);
                            }
                        }
                    }
                    else
                    {
                        // Appends rather than replaces, so the method never returns null.
                        lret.AddRange(JsonConvert.DeserializeObject<ImageInfo2[]>(strResponse));
                    }
                }


            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;
            
        }

        /// <summary>
        /// Gets the info for a single image by patient ID, timepoint code and image type; returns
        /// null when the reply is empty or a step throws.
        /// </summary>
        public IImageInfo GetImageInfo(string patOtherID, short tpCode, int imageType)
        {
            IImageInfo lret = null;

            try
            {

                //---Uri---
                string page = "/Images/GetImageInfo?patOtherID={patOtherID}&tpCode={tpCode}&imageType={imageType}";

                page = ReplaceValue(page, "patOtherID", patOtherID);
                // Widened to int to match how the other methods send timepoint codes.
                page = ReplaceValue(page, "tpCode", (int)tpCode);
                page = ReplaceValue(page, "imageType", imageType);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);

                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // The whole XML reply maps to one ImageInfo, which is returned through the
                        // IImageInfo interface.
                        lret = SerializationHelpers.DeserializeObjectFromXmlString<ImageInfo>(strResponse);
                    }
                    else
                    {
                        lret = JsonConvert.DeserializeObject<ImageInfo>(strResponse);
                    }
                }

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Downloads the default image for an entity at the requested size, decrypting it in server
        /// sessions; returns null on an empty reply or failure.
        /// </summary>
        public byte[] GetEntityDefaultImage(string entityID, enumEntityType entityType, int width, int height, OceanProgressCallback progressCallback)
        {
            byte[] lret = null;

            try
            {


                //---Uri---
                string page = "/Images/GetEntityDefaultImage?entityID={entityID}&entityType={entityType}&width={width}&height={height}";

                page = ReplaceValue(page, "entityID", entityID);
                // The enum is sent as its numeric value, not its name.
                page = ReplaceValue(page, "entityType", (int)entityType);
                page = ReplaceValue(page, "width", width);
                page = ReplaceValue(page, "height", height);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                lret = this.Ocean.GetResponseBinary(uri, progressCallback);
                // Empty or null bytes skip decryption and are returned as they are.
                if (lret != null && lret.Length > 0)
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(this.Ocean);
                        // Decrypts with the key and client ID the session holds at this moment.
                        lret = crypto.DecryptData(lret);
                    }
                }

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }




        
        /// <summary>
        /// Downloads the tooth chart image for a treatment card entry at the given size and returns
        /// the bytes as received, with no decryption in either session type.
        /// </summary>
        public byte[] GetToothChartImageDataForTreatmentCardEntry(string ptceID, int width, int height, OceanProgressCallback progressCallback)
        {
            byte[] lret = null;

            try
            {

                //---Uri---
                string page = "/Images/GetToothChartImageForTreatmentCardEntry?ptceID={ptceID}&width={width}&height={height}";

                page = ReplaceValue(page, "ptceID", ptceID);
                page = ReplaceValue(page, "width", width);
                page = ReplaceValue(page, "height", height);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                lret = this.Ocean.GetResponseBinary(uri, progressCallback);

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Same endpoint as the sized overload but without width and height in the query, so the
        /// server's own sizing applies; the bytes are returned as received.
        /// </summary>
        public byte[] GetToothChartImageDataForTreatmentCardEntry(string ptceID, OceanProgressCallback progressCallback)
        {
            byte[] lret = null;

            try
            {

                //---Uri---
                string page = "/Images/GetToothChartImageForTreatmentCardEntry?ptceID={ptceID}";

                page = ReplaceValue(page, "ptceID", ptceID);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                // The raw reply, which may be null or empty, is returned unchanged.
                lret = this.Ocean.GetResponseBinary(uri, progressCallback);

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Uses the separate ...Entry2 endpoint, which also takes a tooth chart view ID; the bytes
        /// are returned as received.
        /// </summary>
        public byte[] GetToothChartImageDataForTreatmentCardEntry2(string ptceID, int width, int height, string toothChartViewId, OceanProgressCallback progressCallback)
        {
            byte[] lret = null;

            try
            {

                //---Uri---
                string page = "/Images/GetToothChartImageForTreatmentCardEntry2?ptceID={ptceID}&width={width}&height={height}&toothChartViewId={toothChartViewId}";

                page = ReplaceValue(page, "ptceID", ptceID);
                page = ReplaceValue(page, "width", width);
                page = ReplaceValue(page, "height", height);
                page = ReplaceValue(page, "toothChartViewId", toothChartViewId);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                lret = this.Ocean.GetResponseBinary(uri, progressCallback);

            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Uploads an entity's default image as the request body and returns the server's boolean
        /// reply, or false if the image is empty, the reply is blank or a step throws.
        /// </summary>
        public bool SetEntityDefaultImage(string entityID, enumEntityType entityType, byte[] image)
        {
            bool lret = false;

            try
            {

                //---if the image is null, return---
                if (image == null || image.Length == 0)
                {
                    // Null or empty input returns false before any URL is built or request is
                    // sent.
                    return lret;
                }

                //---Uri---
                string page = "/Images/SetEntityDefaultImage?entityID={entityID}&entityType={entityType}";

                page = ReplaceValue(page, "entityID", entityID);
                page = ReplaceValue(page, "entityType", (int)entityType);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                // In server sessions the bytes are encrypted before the upload, matching the
                // decryption done on downloads.
                if(this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    image = crypto.EncryptData(image);

                    //--if for some reason the image is empty, return---
                    if(image==null || image.Length==0)
                    {
                        // An empty encryption result also returns false, so nothing is sent.
                        return lret;
                    }
                    
                }

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri, image, (int)30 * 6000/*3  minutes*/);
                // The timeout given above, 30 * 6000, works out to 180000.
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {

                        // The reply is a serialized boolean, read as XML or JSON by session type
                        // like the rest of the class.
                        lret = SerializationHelpers.DeserializeObjectFromXmlString<bool>(strResponse);

                    }
                    else
                    {
                        lret = JsonConvert.DeserializeObject<bool>(strResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Same flow as SetEntityDefaultImage against the SetEntityImage endpoint: reject empty
        /// input, encrypt in server sessions, post, then parse a boolean.
        /// </summary>
        public bool SetEntityImage(string entityID, enumEntityType entityType, byte[] image)
        {
            bool lret = false;

            try
            {

                //---if the image is null, return---
                if (image == null || image.Length == 0)
                {
                    // Null or empty input returns false without contacting the server.
                    return lret;
                }

                //---Uri---
                string page = "/Images/SetEntityImage?entityID={entityID}&entityType={entityType}";

                page = ReplaceValue(page, "entityID", entityID);
                page = ReplaceValue(page, "entityType", (int)entityType);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    image = crypto.EncryptData(image);

                    //--if for some reason the image is empty, return---
                    if (image == null || image.Length == 0)
                    {
                        // If encryption yields nothing, the method returns false and sends no
                        // request.
                        return lret;
                    }

                }

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri, image, (int)30 * 6000/*3  minutes*/);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {

                        // The server's reply decides the result; a blank reply leaves it false.
                        lret = SerializationHelpers.DeserializeObjectFromXmlString<bool>(strResponse);

                    }
                    else
                    {
                        lret = JsonConvert.DeserializeObject<bool>(strResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Uploads a treatment-card image keyed by location, employee and record IDs, using the
        /// same empty check, encryption and boolean reply as the entity uploads.
        /// </summary>
        public bool SetTxCardImage(string locationID, string employeeID, string recID, byte[] image)
        {
            bool lret = false;

            try
            {

                //---if the image is null, return---
                if (image == null || image.Length == 0)
                {
                    // Null or empty input returns false before any request.
                    return lret;
                }

                //---Uri---
                string page = "/Images/SetTxCardImage?locationID={locationID}&employeeID={employeeID}&recID={recID}";

                page = ReplaceValue(page, "locationID", locationID);
                page = ReplaceValue(page, "employeeID", employeeID);
                page = ReplaceValue(page, "recID", recID);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    image = crypto.EncryptData(image);

                    //--if for some reason the image is empty, return---
                    if (image == null || image.Length == 0)
                    {
                        // An empty encryption result returns false and sends nothing.
                        return lret;
                    }

                }

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri, image, (int)30 * 6000/*3  minutes*/);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {

                        lret = SerializationHelpers.DeserializeObjectFromXmlString<bool>(strResponse);

                    }
                    else
                    {
                        lret = JsonConvert.DeserializeObject<bool>(strResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Posts signature bytes to the SignatureCapture endpoint with no query parameters,
        /// encrypting them in server sessions, and returns the server's boolean.
        /// </summary>
        public bool SetSignatureImage(byte[] signature)
        {
            bool lret = false;

            try
            {

                //---if the image is null, return---
                if (signature == null || signature.Length == 0)
                {
                    // Null or empty signature data returns false without a request.
                    return lret;
                }

                //---Uri---
                string page = "/Images/SignatureCapture";

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    signature = crypto.EncryptData(signature);

                    //--if for some reason the image is empty, return---
                    if (signature == null || signature.Length == 0)
                    {
                        return lret;
                    }

                }

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri, signature, (int)30 * 1000);
                // The shorter timeout given above, 30 * 1000, works out to 30000.
                if (!String.IsNullOrEmpty(strResponse))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {

                        lret = SerializationHelpers.DeserializeObjectFromXmlString<bool>(strResponse);

                    }
                    else
                    {
                        lret = JsonConvert.DeserializeObject<bool>(strResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Fetches all capture sequences. The reply is always read as JSON, whatever the session
        /// type.
        /// </summary>
        public List<ImageSequence> GetAllCaptureSequences()
        {

            List<ImageSequence> lret = new List<ImageSequence>();

            try
            {

                //---Uri---
                string page = "/Images/GetAllCaptureSequences";
                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    // JSON text that is null replaces the empty list with null.
                    lret = JsonConvert.DeserializeObject<List<ImageSequence>>(strResponse);
                }


            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Fetches the image descriptors and always reads the reply as JSON, regardless of session
        /// type.
        /// </summary>
        public List<ImageDescriptor> GetImageDescriptors()
        {

            List<ImageDescriptor> lret = new List<ImageDescriptor>();

            try
            {

                //---Uri---
                string page = "/Images/GetImageDescriptors";
                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    lret = JsonConvert.DeserializeObject<List<ImageDescriptor>>(strResponse);
                }


            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }


        /// <summary>
        /// Fetches the default timepoint names as a JSON string array, with no XML branch.
        /// </summary>
        public List<string> GetDefaultTimePointNames()
        {
            List<string> lret = new List<string>();

            try
            {

                //---Uri---
                string page = "/Images/GetDefaultTimePointNames";
                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    lret = JsonConvert.DeserializeObject<List<string>>(strResponse);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return lret;
        }

        /// <summary>
        /// Creates a timepoint for a patient with the given name and date and returns the new
        /// PatientTimepoint from the JSON reply, or null on an empty reply or failure.
        /// </summary>
        public PatientTimepoint AddTimePoint(string patId, string tpName, DateTime tpDate)
        {

            PatientTimepoint lret = null;

            try
            {

                //---Uri---
                string page = "/Images/AddTimePoint?patId={patId}&tpName={tpName}&tpDate={tpDate}";

                page = ReplaceValue(page, "patId", patId);
                page = ReplaceValue(page, "tpName", tpName);
                // The date is sent as the string from DataHelpers.ToUTCDateString rather than the
                // DateTime's own ToString.
                page = ReplaceValue(page, "tpDate", DataHelpers.ToUTCDateString(tpDate));

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);



                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    lret = JsonConvert.DeserializeObject<PatientTimepoint>(strResponse);
                }


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

        /// <summary>
        /// Uploads image bytes for a patient timepoint and image type code. It has no empty-input
        /// check and no encryption step, and it always reads the boolean reply as JSON.
        /// </summary>
        public bool SetTimePointImage(string patId, string tpId, string imageTypeCode, byte[] imageData)
        {

            bool lret = false;

            try
            {

                //---Uri---
                string page = "/Images/SetTimePointImage?patId={patId}&tpId={tpId}&imageTypeCode={imageTypeCode}";

                page = ReplaceValue(page, "patId", patId);
                page = ReplaceValue(page, "tpId", tpId);
                page = ReplaceValue(page, "imageTypeCode", imageTypeCode);

                Uri uri = new Uri(this.Ocean.BaseURL.ToString() + page);

                //---Get the response as a string and create the object---
                string strResponse = this.Ocean.GetResponseString(uri, imageData, (int)30 * 1000);
                if (!String.IsNullOrEmpty(strResponse))
                {
                    lret = JsonConvert.DeserializeObject<bool>(strResponse);
                }


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return lret;

        }

    }
}
