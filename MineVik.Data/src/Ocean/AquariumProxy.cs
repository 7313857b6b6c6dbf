/*
 * Wraps the server's Aquarium endpoints behind plain method calls, using the Ocean object handed
 * to the constructor. Each request method builds a relative path with brace tokens, fills them
 * through ReplaceValue from ProxyBase, appends the result to Ocean.BaseURL and fetches the reply
 * through Ocean.GetResponseString or GetResponseBinary. Most list methods switch on
 * IsOceanServerSession: when it is true they parse the reply as XML and deserialize each
 * descendant element on its own, and otherwise they hand the whole body to Json.NET as a list.
 * Exceptions go to ExceptionHandler.HandleException, and the method then returns its starting
 * value: an empty list, false, null or string.Empty. Media file sources also pass through
 * OceanCrypto, which decrypts the URL, key and credentials in the XML branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.Aquarium;
using Newtonsoft.Json;
using System.Xml.Linq;
using MineVik.DataModel.Core.Aquarium;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// The class declares no fields of its own, so each result depends only on the arguments and on
    /// the state of the shared Ocean object (BaseURL, session mode, supported features) at the
    /// moment of the call.
    /// </summary>
    public class AquariumProxy : ProxyBase
    {
        /// <summary>
        /// The ocean argument is passed to ProxyBase, which exposes it as this.Ocean to the request
        /// methods below.
        /// </summary>
        public AquariumProxy(OceanBase ocean) : base(ocean)
        {
        }

        /// <summary>
        /// Returns the presentation ids shared with one patient. A caller must handle null as well
        /// as an empty array, because null comes back both for an empty reply and after a caught
        /// exception. The progress callback is passed on to the download.
        /// </summary>
        public string[] GetSharedPresentationIdsByPatient(string patientId, MineVik.Data.Core.Ocean.OceanProgressCallback progress)
        {
            // Starting with null lets a caller tell "no usable reply" from a real empty answer: a
            // body of [] deserializes to a zero-length array, not to null.
            string[] ids = null;
            try
            {
                string method = "/Aquarium/GetSharedPresentationIdsByPatient?patientId={patientId}";
                method = this.ReplaceValue(method, "patientId", patientId);

                // The base URL and the path are joined as plain text. If the result is not a valid
                // absolute URI, the Uri constructor throws, the catch below handles it, and ids
                // stays null.
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri, progress);
                if (!string.IsNullOrEmpty(response))
                {
                    // This method has no IsOceanServerSession switch, so the body is read as a
                    // JSON string array whatever the session mode is.
                    ids = JsonConvert.DeserializeObject<string[]>(response);
                }
            }
            catch (Exception ex)
            {
                // Network, URI and JSON failures all end up here. If the handler returns, control
                // falls through to the return with ids still holding whatever it had, which is
                // null unless deserialization had already finished.
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return ids;
        }

        /// <summary>
        /// Stores the given presentation ids as shared for patientId and returns the server's
        /// true/false answer. It returns false when the reply is empty or when any step throws.
        /// </summary>
        public bool SetSharedPresentationsForPatient(string patientId, string[] presentationIds, MineVik.Data.Core.Ocean.OceanProgressCallback progress)
        {
            bool success = false;
            try
            {
                string method = "/Aquarium/SetSharedPresentationsForPatient?patientId={patientId}";
                method = this.ReplaceValue(method, "patientId", patientId);
                
                // Json.NET writes the array as a JSON list such as ["a","b"]. An empty array
                // becomes [] and a null array becomes the literal null, and either one is sent as
                // it is.
                string content = JsonConvert.SerializeObject(presentationIds);

                Uri uri = new Uri(this.Ocean.BaseURL + method);
                // This overload takes a body and a content type, unlike the calls that pass only a
                // Uri. The ids therefore travel in the request body, while only patientId goes in
                // the query string.
                string response = this.Ocean.GetResponseString(uri, content, "application/json");
                if (!string.IsNullOrEmpty(response))
                {
                    // The reply must be a JSON boolean such as true. A body that cannot be
                    // converted to bool throws, and the catch leaves success at false.
                    success = JsonConvert.DeserializeObject<bool>(response);
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return success;
        }

        /// <summary>
        /// Tells the server that a patient viewed one shared presentation. The query carries the
        /// two ids from the caller plus a source value set in code. The result is the server's
        /// boolean answer, or false on an empty reply or a failure.
        /// </summary>
        public bool PatientViewedSharedPresentation(string patientId, string presentationId, MineVik.Data.Core.Ocean.OceanProgressCallback progress)
        {
            bool success = false;
            try
            {
                string method = "/Aquarium/PatientViewedSharedPresentation?source={source}&patientId={patientId}&presentationId={presentationId}";
                method = this.ReplaceValue(method, "patientId", patientId);
                method = this.ReplaceValue(method, "presentationId", presentationId);
                // The source token is filled with the fixed string "0" on every call from this
                // method, so callers cannot choose it.
                method = this.ReplaceValue(method, "source", "0");
                
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri, progress);
                if (!string.IsNullOrEmpty(response))
                {
                    // The reply is parsed the same way as in SetSharedPresentationsForPatient: the
                    // JSON boolean is returned as is, and false is kept if the body is empty.
                    success = JsonConvert.DeserializeObject<bool>(response);
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return success;
        }

        /// <summary>
        /// Fetches presentation records from the fixed GetThumbnailImageInfo endpoint. Unlike
        /// GetPresentations it takes no progress callback and does not check server features.
        /// </summary>
        public List<AquariumPresentation> GetThumbImageInfo(DateTime LastThumbnailRefreshDate)
        {
            List<AquariumPresentation> presentations = new List<AquariumPresentation>();
            try
            {
                string method = "/Aquarium/GetThumbnailImageInfo?LastThumbnailRefreshDate={LastThumbnailRefreshDate}";
                // The DateTime is formatted by ToUTCTimeStringNoOffset before it is put into the
                // query, so the URL carries that helper's text form and not the culture-dependent
                // DateTime.ToString output.
                method = this.ReplaceValue(method, "LastThumbnailRefreshDate", Utility.DataHelpers.ToUTCTimeStringNoOffset(LastThumbnailRefreshDate));
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    // The session mode chooses the wire format: XML when IsOceanServerSession
                    // returns true, JSON otherwise. The same switch repeats in the list methods
                    // below.
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        // Descendants walks the whole tree under the root, not only its direct
                        // children. Nested elements are therefore also offered to the
                        // deserializer, and only results that come back non-null are kept.
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            // Each element is deserialized on its own as AquariumPresentation, so
                            // one element that yields null is skipped without affecting the
                            // others.
                            AquariumPresentation presentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumPresentation>(xe);
                            if (presentation != null)
                                presentations.Add(presentation);
                        }
                    }
                    else
                    {
                        // The JSON branch replaces the pre-built empty list with the
                        // deserializer's result. A body that is the JSON literal null therefore
                        // makes the method return null instead of an empty list.
                        presentations = JsonConvert.DeserializeObject<List<AquariumPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in the XML loop can come after some elements have already been
                // added, so the caller may get a partial list. In the JSON branch the list is
                // replaced only after a full parse, so it stays empty.
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return presentations;
        }


        /// <summary>
        /// Returns presentation records like GetThumbImageInfo, but picks the endpoint from the
        /// server's features and forwards progress. Replies from either endpoint are normalised to
        /// the AquariumPresentation type.
        /// </summary>
        public List<AquariumPresentation> GetPresentations(DateTime LastThumbnailRefreshDate, MineVik.Data.Core.Ocean.OceanProgressCallback progress)
        {
            List<AquariumPresentation> presentations = new List<AquariumPresentation>();
            try
            {
                string method = string.Empty;
                // For example, when OceanFeature.Aquarium3 is supported the path becomes
                // /Aquarium/GetPresentations3?LastThumbnailRefreshDate=..., and otherwise it
                // becomes /Aquarium/GetPresentations2?....
                if (this.Ocean.FeatureSupported(OceanFeature.Aquarium3))
                {
                    method = "GetPresentations3";
                }
                else
                {
                    method = "GetPresentations2";
                }

                // The endpoint name itself is a brace token here, so it is filled in first and the
                // date second.
                string url = "/Aquarium/{GetPresentations}?LastThumbnailRefreshDate={LastThumbnailRefreshDate}";
                url = this.ReplaceValue(url, "GetPresentations", method);
                
                url = this.ReplaceValue(url, "LastThumbnailRefreshDate", Utility.DataHelpers.ToUTCTimeStringNoOffset(LastThumbnailRefreshDate));
                Uri uri = new Uri(this.Ocean.BaseURL + url);
                string response = this.Ocean.GetResponseString(uri, progress);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            // XML from the newer endpoints tags its records AquariumPresentation2
                            // or AquariumPresentation3. Renaming them to AquariumPresentation lets
                            // the single typed deserializer call below read both, and elements
                            // with any other name keep their name.
                            if (xe.Name == "AquariumPresentation2" || xe.Name == "AquariumPresentation3")
                            {
                                xe.Name = "AquariumPresentation";
                            }
                            AquariumPresentation presentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumPresentation>(xe);
                            if (presentation != null)
                                presentations.Add(presentation);
                        }
                    }
                    else
                    {
                        // The JSON text is rewritten as a raw string before parsing, so every
                        // occurrence is shortened, including any inside string values. For
                        // example, a tag "AquariumPresentation3" becomes "AquariumPresentation",
                        // while "AquariumPresentation" alone is left unchanged.
                        response = response.Replace("AquariumPresentation2", "AquariumPresentation");
                        response = response.Replace("AquariumPresentation3", "AquariumPresentation");
                        // After the rewrite the whole body is read as a list of the base type,
                        // with the same null-literal and exception behaviour as the JSON branch in
                        // GetThumbImageInfo.
                        presentations = JsonConvert.DeserializeObject<List<AquariumPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return presentations;
        }

        /// <summary>
        /// Downloads the full diagnosis list from GetDiagnoses. It takes no arguments and no
        /// progress callback, and it returns an empty list on an empty reply or a failure.
        /// </summary>
        public List<AquariumDiagnosis> GetDiagnoses()
        {
            List<AquariumDiagnosis> diagnoses = new List<AquariumDiagnosis>();
            try
            {
                string method = "/Aquarium/GetDiagnoses";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            // Each descendant is offered to the deserializer as AquariumDiagnosis,
                            // and a null result drops only that element.
                            AquariumDiagnosis diagnosis = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosis>(xe);
                            if (diagnosis != null)
                                diagnoses.Add(diagnosis);
                        }
                    }
                    else
                    {
                        // In JSON mode the body must be a JSON array of diagnoses; the list from
                        // the deserializer replaces the empty one.
                        diagnoses = JsonConvert.DeserializeObject<List<AquariumDiagnosis>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnoses;
        }

        /// <summary>
        /// Downloads the full treatment list from GetTreatments, using the same XML/JSON switch and
        /// the same fallback to an empty list as GetDiagnoses.
        /// </summary>
        public List<AquariumTreatment> GetTreatments()
        {
            List<AquariumTreatment> treatments = new List<AquariumTreatment>();
            try
            {
                string method = "/Aquarium/GetTreatments";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumTreatment treatment = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumTreatment>(xe);
                            if (treatment != null)
                                treatments.Add(treatment);
                        }
                    }
                    else
                    {
                        treatments = JsonConvert.DeserializeObject<List<AquariumTreatment>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return treatments;
        }

        /// <summary>
        /// Downloads the diagnosis–treatment link records for all diagnoses. GetDiagnosisTreatments
        /// and GetTreatmentDiagnoses return the same record type, each narrowed by one id.
        /// </summary>
        public List<AquariumDiagnosisTreatment> GetDiagnosesTreatments()
        {
            List<AquariumDiagnosisTreatment> diagnosesTreatment = new List<AquariumDiagnosisTreatment>();
            try
            {
                string method = "/Aquarium/GetDiagnosesTreatments";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumDiagnosisTreatment diagnosisTreatment = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosisTreatment>(xe);
                            if (diagnosisTreatment != null)
                                diagnosesTreatment.Add(diagnosisTreatment);
                        }
                    }
                    else
                    {
                        diagnosesTreatment = JsonConvert.DeserializeObject<List<AquariumDiagnosisTreatment>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnosesTreatment;
        }

        /// <summary>
        /// Same record type as GetDiagnosesTreatments, but the server gets one DiagnosisID in the
        /// query and returns only the links it selects for that id.
        /// </summary>
        public List<AquariumDiagnosisTreatment> GetDiagnosisTreatments(string DiagnosisID)
        {
            List<AquariumDiagnosisTreatment> diagnosesTreatment = new List<AquariumDiagnosisTreatment>();
            try
            {
                string method = "/Aquarium/GetDiagnosisTreatments?DiagnosisID={DiagnosisID}";
                // The caller's DiagnosisID is put into the query through ReplaceValue, and the
                // method itself does no null or empty check on it.
                method = this.ReplaceValue(method, "DiagnosisID", DiagnosisID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumDiagnosisTreatment diagnosisTreatment = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosisTreatment>(xe);
                            if (diagnosisTreatment != null)
                                diagnosesTreatment.Add(diagnosisTreatment);
                        }
                    }
                    else
                    {
                        diagnosesTreatment = JsonConvert.DeserializeObject<List<AquariumDiagnosisTreatment>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnosesTreatment;
        }

        /// <summary>
        /// The reverse lookup of GetDiagnosisTreatments: the TreatmentID goes in the query, and the
        /// reply is parsed into AquariumDiagnosisTreatment records in the same way.
        /// </summary>
        public List<AquariumDiagnosisTreatment> GetTreatmentDiagnoses(string TreatmentID)
        {
            List<AquariumDiagnosisTreatment> diagnosesTreatment = new List<AquariumDiagnosisTreatment>();
            try
            {
                string method = "/Aquarium/GetTreatmentDiagnoses?TreatmentID={TreatmentID}";
                method = this.ReplaceValue(method, "TreatmentID", TreatmentID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumDiagnosisTreatment diagnosisTreatment = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosisTreatment>(xe);
                            if (diagnosisTreatment != null)
                                diagnosesTreatment.Add(diagnosisTreatment);
                        }
                    }
                    else
                    {
                        diagnosesTreatment = JsonConvert.DeserializeObject<List<AquariumDiagnosisTreatment>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnosesTreatment;
        }

        /// <summary>
        /// Downloads the diagnosis–presentation links for all diagnoses. GetDiagnosisPresentations
        /// asks for the links of a single diagnosis.
        /// </summary>
        public List<AquariumDiagnosisPresentation> GetDiagnosesPresentations()
        {
            List<AquariumDiagnosisPresentation> diagnosesPresentations = new List<AquariumDiagnosisPresentation>();
            try
            {
                string method = "/Aquarium/GetDiagnosesPresentations";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumDiagnosisPresentation diagnosisPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosisPresentation>(xe);
                            if (diagnosisPresentation != null)
                                diagnosesPresentations.Add(diagnosisPresentation);
                        }
                    }
                    else
                    {
                        diagnosesPresentations = JsonConvert.DeserializeObject<List<AquariumDiagnosisPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnosesPresentations;
        }

        /// <summary>
        /// Fetches the diagnosis–presentation links for one DiagnosisID. On an empty reply or a
        /// failure the result is an empty list, not null, unless the JSON body is the literal null.
        /// </summary>
        public List<AquariumDiagnosisPresentation> GetDiagnosisPresentations(string DiagnosisID)
        {
            List<AquariumDiagnosisPresentation> diagnosisPresentations = new List<AquariumDiagnosisPresentation>();
            try
            {
                string method = "/Aquarium/GetDiagnosisPresentations?DiagnosisID={DiagnosisID}";
                method = this.ReplaceValue(method, "DiagnosisID", DiagnosisID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumDiagnosisPresentation diagnosisPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumDiagnosisPresentation>(xe);
                            if (diagnosisPresentation != null)
                                diagnosisPresentations.Add(diagnosisPresentation);
                        }
                    }
                    else
                    {
                        diagnosisPresentations = JsonConvert.DeserializeObject<List<AquariumDiagnosisPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return diagnosisPresentations;
        }

        /// <summary>
        /// Downloads the treatment–presentation links for all treatments. GetTreatmentPresentations
        /// narrows the request to one TreatmentID.
        /// </summary>
        public List<AquariumTreatmentPresentation> GetTreatmentsPresentations()
        {
            List<AquariumTreatmentPresentation> treatmentsPresentation = new List<AquariumTreatmentPresentation>();
            try
            {
                string method = "/Aquarium/GetTreatmentsPresentations";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumTreatmentPresentation treatmentPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumTreatmentPresentation>(xe);
                            if (treatmentPresentation != null)
                                treatmentsPresentation.Add(treatmentPresentation);
                        }
                    }
                    else
                    {
                        treatmentsPresentation = JsonConvert.DeserializeObject<List<AquariumTreatmentPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return treatmentsPresentation;
        }

        /// <summary>
        /// Fetches the treatment–presentation links for one TreatmentID, using the query-token
        /// pattern of GetTreatmentDiagnoses and the parsing of GetTreatmentsPresentations.
        /// </summary>
        public List<AquariumTreatmentPresentation> GetTreatmentPresentations(string TreatmentID)
        {
            List<AquariumTreatmentPresentation> treatmentPresentations = new List<AquariumTreatmentPresentation>();
            try
            {
                string method = "/Aquarium/GetTreatmentPresentations?TreatmentID={TreatmentID}";
                method = this.ReplaceValue(method, "TreatmentID", TreatmentID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumTreatmentPresentation treatmentPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumTreatmentPresentation>(xe);
                            if (treatmentPresentation != null)
                                treatmentPresentations.Add(treatmentPresentation);
                        }
                    }
                    else
                    {
                        treatmentPresentations = JsonConvert.DeserializeObject<List<AquariumTreatmentPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return treatmentPresentations;
        }

        /// <summary>
        /// Downloads the list of libraries. Library contents come separately from
        /// GetLibrariesPresentations or GetLibraryPresentations.
        /// </summary>
        public List<AquariumLibrary> GetLibraries()
        {
            List<AquariumLibrary> aquariumLibraries = new List<AquariumLibrary>();
            try
            {
                string method = "/Aquarium/GetLibraries";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumLibrary aquariumLibrary = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumLibrary>(xe);
                            if (aquariumLibrary != null)
                                aquariumLibraries.Add(aquariumLibrary);
                        }
                    }
                    else
                    {
                        aquariumLibraries = JsonConvert.DeserializeObject<List<AquariumLibrary>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return aquariumLibraries;
        }

        /// <summary>
        /// Downloads the library–presentation links for all libraries. The per-library form is
        /// GetLibraryPresentations.
        /// </summary>
        public List<AquariumLibraryPresentation> GetLibrariesPresentations()
        {
            List<AquariumLibraryPresentation> librariesPresentation = new List<AquariumLibraryPresentation>();
            try
            {
                string method = "/Aquarium/GetLibrariesPresentations";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumLibraryPresentation libraryPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumLibraryPresentation>(xe);
                            if (libraryPresentation != null)
                                librariesPresentation.Add(libraryPresentation);
                        }
                    }
                    else
                    {
                        librariesPresentation = JsonConvert.DeserializeObject<List<AquariumLibraryPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return librariesPresentation;
        }

        /// <summary>
        /// Fetches the library–presentation links for one LibraryID, passed in the query. The XML
        /// branch adds each non-null element, so a failure partway through can leave a partial
        /// list.
        /// </summary>
        public List<AquariumLibraryPresentation> GetLibraryPresentations(string LibraryID)
        {
            List<AquariumLibraryPresentation> libraryPresentation = new List<AquariumLibraryPresentation>();
            try
            {
                string method = "/Aquarium/GetLibraryPresentations?LibraryID={LibraryID}";
                method = this.ReplaceValue(method, "LibraryID", LibraryID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumLibraryPresentation librarayPresentation = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumLibraryPresentation>(xe);
                            if (librarayPresentation != null)
                                libraryPresentation.Add(librarayPresentation);
                        }
                    }
                    else
                    {
                        libraryPresentation = JsonConvert.DeserializeObject<List<AquariumLibraryPresentation>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return libraryPresentation;
        }

        /// <summary>
        /// Downloads the playlist records. Their entries come from GetPlaylistsItems for all
        /// playlists or GetPlaylistItems for one.
        /// </summary>
        public List<AquariumPlaylist> GetPlaylists()
        {
            List<AquariumPlaylist> playlists = new List<AquariumPlaylist>();
            try
            {
                string method = "/Aquarium/GetPlaylists";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumPlaylist playlist = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumPlaylist>(xe);
                            if (playlist != null)
                                playlists.Add(playlist);
                        }
                    }
                    else
                    {
                        playlists = JsonConvert.DeserializeObject<List<AquariumPlaylist>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return playlists;
        }

        /// <summary>
        /// Downloads the playlist items of all playlists in one request, with the same XML/JSON
        /// switch and empty-list fallback as GetPlaylists.
        /// </summary>
        public List<AquariumPlaylistItem> GetPlaylistsItems()
        {
            List<AquariumPlaylistItem> playlistItems = new List<AquariumPlaylistItem>();
            try
            {
                string method = "/Aquarium/GetPlaylistsItems";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumPlaylistItem playlistItem = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumPlaylistItem>(xe);
                            if (playlistItem != null)
                                playlistItems.Add(playlistItem);
                        }
                    }
                    else
                    {
                        playlistItems = JsonConvert.DeserializeObject<List<AquariumPlaylistItem>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return playlistItems;
        }

        /// <summary>
        /// Fetches the items of one playlist, passing PlaylistID as a query token.
        /// </summary>
        public List<AquariumPlaylistItem> GetPlaylistItems(string PlaylistID)
        {
            List<AquariumPlaylistItem> playlistItems = new List<AquariumPlaylistItem>();
            try
            {
                string method = "/Aquarium/GetPlaylistItems?PlaylistID={PlaylistID}";
                method = this.ReplaceValue(method, "PlaylistID", PlaylistID);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            AquariumPlaylistItem playlistItem = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumPlaylistItem>(xe);
                            if (playlistItem != null)
                                playlistItems.Add(playlistItem);
                        }
                    }
                    else
                    {
                        playlistItems = JsonConvert.DeserializeObject<List<AquariumPlaylistItem>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return playlistItems;
        }

        /// <summary>
        /// Resolves where and how a media file can be fetched for a given client. In the XML branch
        /// each source's URL, key and credentials are decrypted before it is returned, and in the
        /// JSON branch only the key text is decoded from base64.
        /// </summary>
        public List<IAquariumMediaFileSource> GetMediaFileSource(string mediaFileName, enumPresentationMediaType mediaType,
            enumClientOS clientOS, string platformDescription, int width, int height)
        {
            List<IAquariumMediaFileSource> mediaFileSources = new List<IAquariumMediaFileSource>();
            try
            {
                // Six brace tokens are filled in the lines below, and each value is supplied by
                // one ReplaceValue call.
                string method = "/Aquarium/GetMediaFileSource?mediaFileName={mediaFileName}&mediaType={mediaType}&clientOS={clientOS}&platformDescription={platformDescription}&width={width}&height={height}";
                method = this.ReplaceValue(method, "mediaFileName", mediaFileName);
                // The enums are cast to int, so the query carries their numeric values rather than
                // their member names. The int overload of ReplaceValue is also used for width and
                // height.
                method = this.ReplaceValue(method, "mediaType", (int)mediaType);
                method = this.ReplaceValue(method, "clientOS", (int)clientOS);
                method = this.ReplaceValue(method, "platformDescription", platformDescription);
                method = this.ReplaceValue(method, "width", width);
                method = this.ReplaceValue(method, "height", height);
                
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);
                if (!string.IsNullOrEmpty(response))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        // A single OceanCrypto built on the same Ocean object is reused for every
                        // element in the reply.
                        OceanCrypto crypto = new OceanCrypto(this.Ocean);
                        XDocument doc = XDocument.Parse(response);
                        List<XElement> ldoc = doc.Root.Descendants().ToList();
                        foreach (XElement xe in ldoc)
                        {
                            // Each element is deserialized as the concrete AquariumMediaFileSource
                            // and then held through the interface, so the fields below are read
                            // and written through IAquariumMediaFileSource.
                            IAquariumMediaFileSource mediaFileSource = Utility.SerializationHelpers.DeserializeObjectFromXElement<AquariumMediaFileSource>(xe);
                            if (mediaFileSource != null)
                            {
                                // Each field is decrypted only when it is non-empty. Null or empty
                                // values are kept as they are and never reach the crypto calls.
                                if (!string.IsNullOrEmpty(mediaFileSource.URL))
                                {
                                    mediaFileSource.URL = crypto.DecryptBase64DataString(mediaFileSource.URL);
                                }

                                if (!string.IsNullOrEmpty(mediaFileSource.KeyCode))
                                {
                                    // KeyCode holds base64 text. It is decoded to bytes, decrypted
                                    // by DecryptData, and the result is stored in Key, while
                                    // KeyCode itself is left unchanged. Invalid base64 throws
                                    // FormatException, which ends the loop in the catch and leaves
                                    // only the sources added so far.
                                    mediaFileSource.Key = crypto.DecryptData(Convert.FromBase64String(mediaFileSource.KeyCode));
                                }

                                if (!string.IsNullOrEmpty(mediaFileSource.Username))
                                {
                                    mediaFileSource.Username = crypto.DecryptBase64DataString(mediaFileSource.Username);
                                }

                                if (!string.IsNullOrEmpty(mediaFileSource.Password))
                                {
                                    mediaFileSource.Password = crypto.DecryptBase64DataString(mediaFileSource.Password);
                                }

                                // A source is added only after all its fields have been decrypted,
                                // so the list never holds a half-decrypted entry from this branch.
                                mediaFileSources.Add(mediaFileSource);
                            }
                        }
                    }
                    else
                    {
                        // The JSON branch does not decrypt anything: URL, Username and Password
                        // are returned exactly as sent.
                        List<AquariumMediaFileSource> tempMediaFileSources = JsonConvert.DeserializeObject<List<AquariumMediaFileSource>>(response);
                        // If the body is the JSON literal null, tempMediaFileSources is null and
                        // this foreach throws. The catch then leaves the result as an empty list.
                        foreach (AquariumMediaFileSource mediaFileSource in tempMediaFileSources)
                        {
                            if (!string.IsNullOrEmpty(mediaFileSource.KeyCode))
                            {
                                // Here Key is just the base64-decoded KeyCode bytes, with no
                                // DecryptData step as in the XML branch.
                                mediaFileSource.Key = Convert.FromBase64String(mediaFileSource.KeyCode);
                            }
                            mediaFileSources.Add(mediaFileSource);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return mediaFileSources;
        }

        /// <summary>
        /// Reads a single name from GetWatermarkName. The reply is handled as a quoted string by
        /// trimming characters rather than by parsing it with Json.NET. An empty reply or a failure
        /// gives string.Empty.
        /// </summary>
        public string GetWatermarkName()
        {
            string watermarkName = string.Empty;
            try
            {
                string method = "/Aquarium/GetWatermarkName";
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                string response = this.Ocean.GetResponseString(uri);

                if (!string.IsNullOrEmpty(response))
                {
                    // At most one quote is removed from each end. For example, a reply of "Logo"
                    // with its surrounding quotes loses the first quote here and the last one
                    // below, leaving Logo. A reply made of a single quote character becomes empty
                    // here, so the end check below is skipped. Escape sequences inside the text
                    // are left as they are.
                    if (response.StartsWith("\""))
                        response = response.Substring(1);

                    if (response.EndsWith("\""))
                        response = response.Substring(0, response.Length - 1);

                    watermarkName = response;
                }                
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return watermarkName;
        }
        
        

        /// <summary>
        /// Downloads a media file as raw bytes through GetResponseBinary, passing on the progress
        /// callback. The result is null if building the URI or the download throws.
        /// </summary>
        public byte[] GetCustomMediaFile(string mediaFileName, MineVik.Data.Core.Ocean.OceanProgressCallback progressCallback)
        {
            byte[] bytes = null;
            try
            {
                string method = "/Aquarium/GetCustomMediaFile?mediaFileName={mediaFileName}";
                method = this.ReplaceValue(method, "mediaFileName", mediaFileName);
                Uri uri = new Uri(this.Ocean.BaseURL + method);
                bytes = this.Ocean.GetResponseBinary(uri, progressCallback);                
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
            return bytes;
        }

        /// <summary>
        /// Makes no request and returns null whatever the file name and client OS are.
        /// </summary>
        public byte[] GetMediaSoundFile(string mediaFileName, enumClientOS clientOS)
        {
            return null;
        }
        
    }
}
