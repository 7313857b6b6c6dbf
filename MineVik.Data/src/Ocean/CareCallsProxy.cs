/*
 * Fetches and saves care calls and their phone numbers over HTTP through the Ocean connection
 * passed to the constructor. Each method builds a request URI from Ocean.BaseURL plus a route and
 * then branches on Ocean.IsOceanServerSession(). In server sessions the payloads are XML, and
 * selected text fields are Base64-encrypted and handled with a new OceanCrypto. Other sessions
 * send and receive plain JSON. Failures go to ExceptionHandler.HandleException, and the method
 * then returns its default value or whatever it had built so far instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core.CareCalls;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// The class declares no fields of its own, so all connection and session state comes from the
    /// OceanBase given to the constructor.
    /// </summary>
    public class CareCallsProxy : ProxyBase
    {
        public CareCallsProxy(OceanBase ocean)
            : base(ocean)
        {
        }


        /// <summary>
        /// Returns the phone numbers attached to one entity. Entities.DataFactory turns the entity
        /// type into a record type before it goes into the query string. An empty response returns
        /// the empty list created below.
        /// </summary>
        public List<CareCallPhoneNumber> GetCareCallPhoneNumbers(string entityID, enumEntityType entityType, OceanProgressCallback progress)
        {
            List<CareCallPhoneNumber> phoneNumbers = new List<CareCallPhoneNumber>();

            try
            {
                // The braced names are placeholders, and each ReplaceValue call below fills the
                // one whose name matches its key.
                string URISuffixString = @"/CareCalls/GetCareCallPhoneNumbers?recID={recID}&recType={recType}";

                URISuffixString = ReplaceValue(URISuffixString, "recID", entityID);
                URISuffixString = ReplaceValue(URISuffixString, "recType", Entities.DataFactory.GetRecordTypeFromEntityType(entityType));

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                string data = Ocean.GetResponseString(iri, progress);

                if (!string.IsNullOrEmpty(data))
                {
                    // Server sessions answer in XML with encrypted fields; any other session's
                    // answer is parsed as JSON after this block.
                    if (Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(Ocean);

                        // Every CareCallPhoneNumber element anywhere under the root is
                        // deserialized on its own, and any element that comes back null is skipped
                        // at the check below.
                        var elements = System.Xml.Linq.XDocument.Parse(data).Root.Descendants("CareCallPhoneNumber").ToList();

                        foreach (System.Xml.Linq.XElement element in elements)
                        {
                            CareCallPhoneNumber Obj = SerializationHelpers.DeserializeObjectFromXElement<CareCallPhoneNumber>(element);

                            if (Obj != null)
                            {
                                // Only non-empty fields are decrypted; null or empty strings are
                                // kept as they are.
                                if (!string.IsNullOrEmpty(Obj.PhoneEntityName))
                                {
                                    Obj.PhoneEntityName = crypto.DecryptBase64DataString(Obj.PhoneEntityName);
                                }

                                if (!string.IsNullOrEmpty(Obj.PhoneEntityIndexName))
                                {
                                    Obj.PhoneEntityIndexName = crypto.DecryptBase64DataString(Obj.PhoneEntityIndexName);
                                }

                                if (!string.IsNullOrEmpty(Obj.PhoneNumber))
                                {
                                    Obj.PhoneNumber = crypto.DecryptBase64DataString(Obj.PhoneNumber);
                                }

                                if (!string.IsNullOrEmpty(Obj.PhoneNumberNotes))
                                {
                                    Obj.PhoneNumberNotes = crypto.DecryptBase64DataString(Obj.PhoneNumberNotes);
                                }

                                phoneNumbers.Add(Obj);
                            }
                        }

                        // Returning here stops the decrypted XML result from falling through to
                        // the JSON parse below.
                        return phoneNumbers;
                    }

                    // The JSON result replaces the empty list wholesale, and no field is decrypted
                    // on this path.
                    phoneNumbers = JsonConvert.DeserializeObject<List<CareCallPhoneNumber>>(data);
                }
            }
            catch (Exception e)
            {
                // Execution continues to the return after handling, so a failure partway through
                // the loop returns the numbers that were added before it.
                ExceptionHandler.HandleException(e, true);
            }

            return phoneNumbers;
        }


        /// <summary>
        /// Lists care calls in a date window, filtered by status, record type and assigned
        /// employee. Both dates are sent as UTC date strings and both enums as their integer
        /// values: a status member whose value is 2 is sent as CareCallStatus=2.
        /// </summary>
        public List<CareCallInfo> GetCareCalls(DateTime startDate, DateTime endDate, eCareCallStatus careCallStatus, eRecType recType, string empID, OceanProgressCallback progress)
        {
            List<CareCallInfo> careCalls = new List<CareCallInfo>();

            try
            {
                string URISuffixString = @"/CareCalls/GetCareCalls?StartDate={startDate}&EndDate={endDate}&CareCallStatus={careCallStatus}&RecType={recType}&AssignedEmpID={empID}";

                URISuffixString = ReplaceValue(URISuffixString, "startDate", DataHelpers.ToUTCDateString(startDate));
                URISuffixString = ReplaceValue(URISuffixString, "endDate", DataHelpers.ToUTCDateString(endDate));
                URISuffixString = ReplaceValue(URISuffixString, "careCallStatus", (int)careCallStatus);
                URISuffixString = ReplaceValue(URISuffixString, "recType", (int)recType);
                URISuffixString = ReplaceValue(URISuffixString, "empID", empID);

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                string data = Ocean.GetResponseString(iri, progress);

                if (!string.IsNullOrEmpty(data))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(Ocean);

                        // The XML body is read as an array of CareCallInfo and copied into the
                        // list. The IndexName, PhoneNumber and Notes fields are then decrypted in
                        // place.
                        careCalls.AddRange(SerializationHelpers.DeserializeObjectFromXmlString<CareCallInfo[]>(data));

                        foreach (CareCallInfo careCall in careCalls)
                        {
                            if (!string.IsNullOrEmpty(careCall.IndexName))
                            {
                                careCall.IndexName = crypto.DecryptBase64DataString(careCall.IndexName);
                            }

                            if (!string.IsNullOrEmpty(careCall.PhoneNumber))
                            {
                                careCall.PhoneNumber = crypto.DecryptBase64DataString(careCall.PhoneNumber);
                            }

                            if (!string.IsNullOrEmpty(careCall.Notes))
                            {
                                careCall.Notes = crypto.DecryptBase64DataString(careCall.Notes);
                            }
                        }

                        return careCalls;
                    }

                    // Other sessions take the JSON list as it is, with no decryption.
                    careCalls = JsonConvert.DeserializeObject<List<CareCallInfo>>(data);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return careCalls;
        }


        /// <summary>
        /// Fetches one care call by its ID. The result is null when the response is empty or a
        /// failure was handled.
        /// </summary>
        public CareCallInfo GetCareCall(string careCallID, OceanProgressCallback progress)
        {
            CareCallInfo careCall = null;

            try
            {
                string URISuffixString = @"/CareCalls/GetCareCall?careCallID={careCallID}";

                URISuffixString = ReplaceValue(URISuffixString, "careCallID", careCallID);

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                string data = Ocean.GetResponseString(iri, progress);

                if (!string.IsNullOrEmpty(data))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(Ocean);

                        // A single object is read using the same XML namespace that SetCareCall
                        // writes with, and its three encrypted fields are then decrypted in place.
                        careCall = SerializationHelpers.DeserializeObjectFromXmlString<CareCallInfo>(data, "http://www.vendor.example", null);

                        if (!string.IsNullOrEmpty(careCall.IndexName))
                        {
                            careCall.IndexName = crypto.DecryptBase64DataString(careCall.IndexName);
                        }

                        if (!string.IsNullOrEmpty(careCall.PhoneNumber))
                        {
                            careCall.PhoneNumber = crypto.DecryptBase64DataString(careCall.PhoneNumber);
                        }

                        if (!string.IsNullOrEmpty(careCall.Notes))
                        {
                            careCall.Notes = crypto.DecryptBase64DataString(careCall.Notes);
                        }

                        return careCall;
                    }

                    careCall = JsonConvert.DeserializeObject<CareCallInfo>(data);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return careCall;
        }


        /// <summary>
        /// Saves a care call and returns the stored record as a CareCallInfo. In server sessions
        /// only Notes is encrypted on the way out, while IndexName, PhoneNumber and Notes are
        /// decrypted on the way back.
        /// </summary>
        public CareCallInfo SetCareCall(CareCall careCall)
        {
            CareCallInfo result = null;

            try
            {
                string URISuffixString = @"/CareCalls/SetCareCall";

                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                if (Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);

                    // This briefly sets Notes on the caller's object to ciphertext for serialization,
                    // and the plain notes are put back right after. A null Notes is left
                    // unencrypted, but an empty string is encrypted.
                    string plainNotes = careCall.Notes;

                    if (careCall.Notes != null)
                    {
                        careCall.Notes = Convert.ToBase64String(crypto.EncryptData(System.Text.Encoding.UTF8.GetBytes(careCall.Notes)));
                    }

                    // The object is serialized while Notes holds ciphertext, in the namespace that
                    // the reply parse below also uses.
                    string xmlData = SerializationHelpers.SerializeObjectToXmlString(careCall, null, "", "http://www.vendor.example", false);

                    careCall.Notes = plainNotes;

                    // The XML body is posted, and the reply is parsed as a CareCallInfo in that
                    // same namespace.
                    result = SerializationHelpers.DeserializeObjectFromXmlString<CareCallInfo>(Ocean.GetResponseString(iri, xmlData), "http://www.vendor.example", null);

                    if (!string.IsNullOrEmpty(result.IndexName))
                    {
                        result.IndexName = crypto.DecryptBase64DataString(result.IndexName);
                    }

                    if (!string.IsNullOrEmpty(result.PhoneNumber))
                    {
                        result.PhoneNumber = crypto.DecryptBase64DataString(result.PhoneNumber);
                    }

                    if (!string.IsNullOrEmpty(result.Notes))
                    {
                        result.Notes = crypto.DecryptBase64DataString(result.Notes);
                    }
                }
                else
                {
                    // Other sessions post the CareCall as plain JSON with Notes unencrypted, and
                    // an empty reply leaves the result null.
                    string jsonData = JsonConvert.SerializeObject(careCall);

                    string data = Ocean.GetResponseString(iri, jsonData);

                    if (!string.IsNullOrEmpty(data))
                    {
                        result = JsonConvert.DeserializeObject<CareCallInfo>(data);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return result;
        }
    }
}
