/*
 * Wraps the questionnaire endpoints of a remote service in typed calls. Each public method builds
 * a URL from Ocean.BaseURL plus a fixed path and calls Ocean.GetResponseString; the two Set
 * methods also pass serialized content. Ocean.IsOceanServerSession picks the wire format: XML in
 * that mode, JSON otherwise. In XML mode, answer and signature fields go through OceanCrypto
 * before sending and after receiving, and GetPatientQuestionnaireFromResponseString is the shared
 * decoding step for GetQuestionnaireData and SetQuestionnaireData. Every public method catches its
 * own exceptions, hands them to ExceptionHandler.HandleException and returns a default value, so
 * callers must treat empty results as possible failures.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using MineVik.DataModel.Questionnaire;
using MineVik.Utility;

using Newtonsoft.Json;

namespace MineVik.Data.Ocean
{
    using Questionnaire = MineVik.DataModel.Questionnaire.Questionnaire;
    /// <summary>
    /// Holds no state of its own beyond the OceanBase handed to ProxyBase. Every call reads Ocean
    /// afresh, so if the session mode changes between calls, the next request uses the other
    /// format.
    /// </summary>
    public class QuestionnaireProxy : ProxyBase
    {
        public QuestionnaireProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region Private Utility Methods

        /// <summary>
        /// Turns an XML PatientQuestionnaire reply into an object with readable fields: it parses
        /// the root, then runs every outer key, inner key and answer field through
        /// DecryptBase64DataString. It returns null for a null or empty response. It also returns
        /// null when any step throws, for example when two keys decode to the same string and
        /// Dictionary.Add throws.
        /// </summary>
        private PatientQuestionnaire GetPatientQuestionnaireFromResponseString(string response)
        {
            // -1 marks an answer without a numeric value; SetQuestionnaireData writes the same
            // marker, so the two must stay in step.
            int nullValue = -1;
            PatientQuestionnaire pq = null;
            try
            {
                if (!String.IsNullOrEmpty(response))
                {
                    pq = SerializationHelpers.DeserializeObjectFromXElement<PatientQuestionnaire>(
                    XDocument.Parse(response).Root,
                    "http://schemas.example");

                    var crypto = new OceanCrypto(Ocean);

                    // answers
                    var rawAnswersDic = pq.PatientAnswers;
                    // Keys can't be changed in place, so both dictionary levels are rebuilt with
                    // decoded keys, while the PatientAnswer objects themselves are reused.
                    var decryptedAnswersDic = new Dictionary<string, Dictionary<string, PatientAnswer>>();
                    for (int i = 0; i < rawAnswersDic.Count; i++)
                    {
                        KeyValuePair<string, Dictionary<string, PatientAnswer>> rawAnswerDicKVP = rawAnswersDic.ElementAt(i);
                        string decryptedAnswerKey = crypto.DecryptBase64DataString(rawAnswerDicKVP.Key);

                        Dictionary<string, PatientAnswer> innerAnswerDic = new Dictionary<string, PatientAnswer>();
                        for (int j = 0; j < rawAnswerDicKVP.Value.Count; j++)
                        {
                            KeyValuePair<string, PatientAnswer> innerAnswerDicKVP = rawAnswerDicKVP.Value.ElementAt(j);
                            string innerAnswerKey = crypto.DecryptBase64DataString(innerAnswerDicKVP.Key);
                            innerAnswerDic.Add(innerAnswerKey, innerAnswerDicKVP.Value);
                        }

                        decryptedAnswersDic.Add(decryptedAnswerKey, innerAnswerDic);
                    }
                    // After this swap the loops below see decoded keys, but the fields inside each
                    // answer are still encoded.
                    pq.PatientAnswers = decryptedAnswersDic;

                    foreach (var dicAnswers in pq.PatientAnswers.Values)
                    {
                        foreach (var answer in dicAnswers.Values)
                        {
                            answer.AnswerID = crypto.DecryptBase64DataString(answer.AnswerID);
                            answer.QuestionID = crypto.DecryptBase64DataString(answer.QuestionID);
                            // An empty ValueDecEnc and a value that decodes to an empty string
                            // both end as -1. Otherwise decimal.Parse reads the text, and a
                            // non-numeric string throws, which makes the whole call return null.
                            // For example, the text "-1" written by SetQuestionnaireData parses
                            // back to -1.
                            if (!String.IsNullOrEmpty(answer.ValueDecEnc))
                            {
                                string decValue = crypto.DecryptBase64DataString(answer.ValueDecEnc);
                                if (String.IsNullOrEmpty(decValue))
                                {
                                    answer.ValueDec = nullValue;
                                }
                                else
                                {
                                    answer.ValueDec = decimal.Parse(decValue);
                                }
                            }
                            else
                            {
                                answer.ValueDec = nullValue;
                            }
                            string valDateStr = crypto.DecryptBase64DataString(answer.ValueDateEnc);
                            // The fixed timestamp is the no-date marker: an empty decoded string
                            // and the marker itself both leave ValueDate at that same moment.
                            // Either way ValueDate is always assigned here and never keeps its
                            // default value.
                            if (!String.IsNullOrEmpty(valDateStr) && !valDateStr.Equals("1899-12-30T00:00:00"))
                            {
                                answer.ValueDate = DateTime.Parse(valDateStr);
                            }
                            else
                            {
                                answer.ValueDate = DateTime.Parse("1899-12-30T00:00:00");
                            }
                            // ValueStr is decoded only when present, so a missing value becomes an
                            // empty string instead of being passed to the decoder.
                            answer.ValueStr = (!String.IsNullOrEmpty(answer.ValueStr)) ? crypto.DecryptBase64DataString(answer.ValueStr) : string.Empty;

                            // Custom answers carry their own encoded AnswerID and ValueStr, which
                            // are decoded the same way as the parent answer.
                            foreach (var ca in answer.PatientCustomAnswers)
                            {
                                ca.AnswerID = crypto.DecryptBase64DataString(ca.AnswerID);
                                ca.ValueStr = crypto.DecryptBase64DataString(ca.ValueStr);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                // A partly decoded object is discarded, so callers get either a fully decoded
                // questionnaire or null.
                pq = null;
            }

            return pq;
        }

        #endregion

        /// <summary>
        /// Returns an empty list when the response is empty or any step fails. In XML mode the
        /// deserialized array is appended to the list; in JSON mode the list is replaced by the
        /// deserialized one.
        /// </summary>
        public List<Employee> GetEmployeesWithQuestionnaireSignatureRight()
        {
            var users = new List<Employee>();
            try
            {
                string locAppend = "/Questionnaire/GetEmployeesWithQuestionnaireSignatureRight";
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        users.AddRange(SerializationHelpers.DeserializeObjectFromXmlString<Employee[]>(response));
                    }
                    else
                    {
                        users = JsonConvert.DeserializeObject<List<Employee>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return users;
        }

        /// <summary>
        /// Lists questionnaire summaries for one patient. In XML mode every
        /// PatientQuestionnaireInfo element anywhere under the root is read, and elements that
        /// deserialize to null are skipped. In JSON mode the whole response becomes the list in one
        /// step.
        /// </summary>
        public List<PatientQuestionnaireInfo> GetQuestionnairesForPatientID(string patientID)
        {
            var pqis = new List<PatientQuestionnaireInfo>();
            try
            {
                string locAppend = "/Questionnaire/GetQuestionnairesForPatient?PatientID={patientID}";
                // The template holds a {patientID} token; ReplaceValue is given the bare token
                // name and the patient ID.
                locAppend = ReplaceValue(locAppend, "patientID", patientID);
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        var descendantElements =
                            XDocument.Parse(response).Root.Descendants("PatientQuestionnaireInfo").ToList();
                        foreach (var e in descendantElements)
                        {
                            var pqi =
                                SerializationHelpers.DeserializeObjectFromXElement<PatientQuestionnaireInfo>(e);
                            if (pqi != null)
                            {
                                pqis.Add(pqi);
                            }
                        }
                    }
                    else
                    {
                        pqis = JsonConvert.DeserializeObject<List<PatientQuestionnaireInfo>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return pqis;
        }

        /// <summary>
        /// Follows the same read pattern as GetQuestionnairesForPatientID, collecting LanguageStyle
        /// elements; failures and empty replies give an empty list.
        /// </summary>
        public List<LanguageStyle> GetLanguageStyles()
        {
            var langs = new List<LanguageStyle>();
            try
            {
                string locAppend = "/Questionnaire/GetLanguageStyles";
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        var descendantElements =
                            XDocument.Parse(response).Root.Descendants("LanguageStyle").ToList();
                        foreach (var e in descendantElements)
                        {
                            var lang =
                                SerializationHelpers.DeserializeObjectFromXElement<LanguageStyle>(e);
                            if (lang != null)
                            {
                                langs.Add(lang);
                            }
                        }
                    }
                    else
                    {
                        langs = JsonConvert.DeserializeObject<List<LanguageStyle>>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return langs;
        }

        /// <summary>
        /// The result starts as a new Questionnaire, so an empty response or a failure returns that
        /// blank object rather than null.
        /// </summary>
        public Questionnaire GetQuestionnaireLayoutForQuestionnaireID(string questionnaireID)
        {
            var q = new Questionnaire();
            try
            {
                string locAppend = "/Questionnaire/GetQuestionnaireLayout?QuestionnaireID={questionnaireID}";
                locAppend = ReplaceValue(locAppend, "questionnaireID", questionnaireID);
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        q = SerializationHelpers.DeserializeObjectFromXElement<Questionnaire>(
                            XDocument.Parse(response).Root,
                            "http://schemas.example");
                    }
                    else
                    {
                        q = JsonConvert.DeserializeObject<Questionnaire>(response);
                        // Only the JSON path calls JsonFinishSetup; the XML path returns the
                        // deserialized object as it is.
                        q.JsonFinishSetup();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return q;
        }

        /// <summary>
        /// Works like GetQuestionnaireLayoutForQuestionnaireID but adds the given date to the
        /// query, and returns a blank Questionnaire on an empty reply or a failure.
        /// </summary>
        public Questionnaire GetQuestionnaireLayoutForQuestionnaireIDAndDate(string questionnaireID, DateTime date)
        {
            var q = new Questionnaire();
            try
            {
                string locAppend = "/Questionnaire/GetQuestionnaireLayoutAsOfDate?QuestionnaireID={questionnaireID}&AsOfDate={date}";
                locAppend = ReplaceValue(locAppend, "questionnaireID", questionnaireID);
                // DataHelpers.ToUTCTimeStringNoOffset formats the date before it is inserted into
                // the query, so callers pass a DateTime rather than text.
                locAppend = ReplaceValue(locAppend, "date", DataHelpers.ToUTCTimeStringNoOffset(date));
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        q = SerializationHelpers.DeserializeObjectFromXElement<Questionnaire>(
                            XDocument.Parse(response).Root,
                            "http://schemas.example");
                    }
                    else
                    {
                        q = JsonConvert.DeserializeObject<Questionnaire>(response);
                        q.JsonFinishSetup();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return q;
        }

        /// <summary>
        /// An empty response returns the blank PatientQuestionnaire created here, but an XML
        /// response that fails to decode returns null from the helper, so callers can receive
        /// either.
        /// </summary>
        public PatientQuestionnaire GetQuestionnaireData(string patientQuestionnaireID)
        {
            var pq = new PatientQuestionnaire();
            try
            {
                string locAppend = "/Questionnaire/GetQuestionnaireData?PatientQuestionnaireID={patientQuestionnaireID}";
                locAppend = ReplaceValue(locAppend, "patientQuestionnaireID", patientQuestionnaireID);
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        // The helper catches its own errors, so a bad XML reply yields null here
                        // instead of reaching this method's catch block.
                        pq = GetPatientQuestionnaireFromResponseString(response);
                    }
                    else
                    {
                        pq = JsonConvert.DeserializeObject<PatientQuestionnaire>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return pq;
        }

        /// <summary>
        /// Builds a map from layout ID to layout. Entries with a null or empty ID are dropped, and
        /// when an ID repeats the first one read is kept. For example, IDs A, "", A, B give two
        /// entries: A (the first one) and B.
        /// </summary>
        public QuestionnaireLayouts GetQuestionnaireLayouts()
        {
            var layouts = new QuestionnaireLayouts();
            try
            {
                string locAppend = "/Questionnaire/GetQuestionnaireLayouts";
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string response = Ocean.GetResponseString(locURI);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        var descendantElements =
                            XDocument.Parse(response).Root.Descendants("QuestionnaireLayout").ToList();
                        // Layouts is set only after a non-empty response, so on an empty reply the
                        // returned object keeps whatever its constructor put there.
                        layouts.Layouts = new Dictionary<string, QuestionnaireLayout>();
                        foreach (var e in descendantElements)
                        {
                            var layout =
                                SerializationHelpers.DeserializeObjectFromXElement<QuestionnaireLayout>(e);
                            if (layout != null && 
                                !String.IsNullOrEmpty(layout.ID) &&
                                !layouts.Layouts.ContainsKey(layout.ID))
                            {
                                layouts.Layouts.Add(layout.ID, layout);
                            }
                        }
                    }
                    else
                    {
                        var results = JsonConvert.DeserializeObject<List<QuestionnaireLayout>>(response);
                        layouts.Layouts = new Dictionary<string, QuestionnaireLayout>();
                        foreach (var q in results)
                        {
                            if (!String.IsNullOrEmpty(q.ID) &&
                                !layouts.Layouts.ContainsKey(q.ID))
                            {
                                layouts.Layouts.Add(q.ID, q);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return layouts;
        }

        /// <summary>
        /// Sends a patient questionnaire and returns the service's copy of it, or null on an empty
        /// reply or a failure. The argument is changed in place: a ValueDec of 0 or null becomes -1
        /// in both modes. In XML mode the IDs and values are also overwritten with encoded strings,
        /// so after the call the returned object is the readable one.
        /// </summary>
        public PatientQuestionnaire SetQuestionnaireData(PatientQuestionnaire questionnaire)
        {
            int nullValue = -1;
            PatientQuestionnaire pq = null;
            try
            {
                // encrypt some properties for server sessions
                if (Ocean.IsOceanServerSession())
                {
                    OceanCrypto crypto = new OceanCrypto(Ocean);
                    if (questionnaire.PatientAnswers.Count > 0)
                    {
                        foreach (var dicAnswers in questionnaire.PatientAnswers.Values)
                        {
                            foreach (var answer in dicAnswers.Values)
                            {
                                // Each answer is stamped with the owning questionnaire's ID before
                                // encoding; that ID itself is not encoded.
                                answer.PatientQuestionnaireID = questionnaire.ID;
                                // Empty IDs are replaced by the encoded empty string, so the
                                // server always receives an encoded value in these fields.
                                answer.AnswerID = (!String.IsNullOrEmpty(answer.AnswerID)) ? crypto.EncryptBase64DataString(answer.AnswerID) : crypto.EncryptBase64DataString(string.Empty);
                                answer.QuestionID = (!String.IsNullOrEmpty(answer.QuestionID)) ? crypto.EncryptBase64DataString(answer.QuestionID) : crypto.EncryptBase64DataString(string.Empty);
                                // Zero and null are both stored as -1, the same marker the decoder
                                // produces for an empty value. For example, 0 becomes -1 and is
                                // sent as the encoded text "-1", while 2.5 is kept.
                                answer.ValueDec = !(answer.ValueDec == null) && !(answer.ValueDec == 0) ? answer.ValueDec : nullValue;
                                answer.ValueDecEnc = crypto.EncryptBase64DataString((answer.ValueDec).ToString());
                                // The "s" format writes the same date-time pattern that the
                                // decoder compares against its no-date marker, so the marker
                                // survives a round trip.
                                answer.ValueDateEnc = crypto.EncryptBase64DataString((answer.ValueDate).ToString("s"));
                                answer.ValueStr = (!String.IsNullOrEmpty(answer.ValueStr)) ? crypto.EncryptBase64DataString(answer.ValueStr) : crypto.EncryptBase64DataString(string.Empty);

                                // Custom answers are optional on the way out; a null list is
                                // skipped.
                                if (answer.PatientCustomAnswers != null)
                                {
                                    foreach (var ca in answer.PatientCustomAnswers)
                                    {
                                        ca.AnswerID = crypto.EncryptBase64DataString(ca.AnswerID);
                                        ca.ValueStr = crypto.EncryptBase64DataString(ca.ValueStr);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (questionnaire.PatientAnswers.Count > 0)
                    {
                        foreach (var dicAnswers in questionnaire.PatientAnswers.Values)
                        {
                            foreach (var answer in dicAnswers.Values)
                            {
                                // JSON mode sends plain values but applies the same zero-or-null
                                // to -1 rule, so both modes store the same marker.
                                answer.ValueDec = !(answer.ValueDec == null) && !(answer.ValueDec == 0) ? answer.ValueDec : nullValue;
                            }
                        }
                    }
                }

                string locAppend = "/Questionnaire/SetQuestionnaireData";
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                var sb = new StringBuilder();
                // Serialization happens after the encoding loop because the serializer writes the
                // fields as they now stand.
                if (Ocean.IsOceanServerSession())
                {
                    sb.Append(SerializationHelpers.
                        SerializeObjectToXmlString(questionnaire, null, string.Empty, "http://schemas.example", false));
                }
                else
                {
                    sb.Append(JsonConvert.SerializeObject(questionnaire));
                }
                // The serialized questionnaire is passed along with the request as the second
                // argument.
                string response = Ocean.GetResponseString(locURI, sb.ToString());
                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        // The XML reply is decoded with the same helper as GetQuestionnaireData,
                        // so it comes back readable.
                        pq = GetPatientQuestionnaireFromResponseString(response);
                    }
                    else
                    {
                        pq = JsonConvert.DeserializeObject<PatientQuestionnaire>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return pq;
        }

        /// <summary>
        /// Sends a signature record and returns the boolean the service replies with; an empty
        /// reply or any failure gives false. In XML mode the argument is changed in place, so
        /// sending the same object twice would encode fields that are already encoded.
        /// </summary>
        public bool SetQuestionnaireSignature(QuestionnaireSignature signature)
        {
            bool success = false;
            try
            {
                if (Ocean.IsOceanServerSession())
                {
                    var crypto = new OceanCrypto(Ocean);
                    signature.RecordID = crypto.EncryptBase64DataString(signature.RecordID);
                    // SignatureBytes is first turned into Base64 text, and that text is then
                    // encoded into Signature.
                    signature.Signature = crypto.EncryptBase64DataString(Convert.ToBase64String(signature.SignatureBytes));
                    // A null or empty note is left untouched instead of being encoded.
                    if (!string.IsNullOrEmpty(signature.Note))
                        signature.Note = crypto.EncryptBase64DataString(signature.Note);
                }

                string locAppend = "/Questionnaire/SetQuestionnaireSignatureData";
                var locURI = new Uri(Ocean.BaseURL + locAppend);
                string postString = String.Empty;
                if (Ocean.IsOceanServerSession())
                {
                    postString = SerializationHelpers.
                        SerializeObjectToXmlString(signature, null, string.Empty, "http://schemas.example", false);
                }
                else
                {
                    postString = JsonConvert.SerializeObject(signature);
                }
                string response = Ocean.GetResponseString(locURI, postString);

                if (!String.IsNullOrEmpty(response))
                {
                    if (Ocean.IsOceanServerSession())
                    {
                        // In both modes the reply is a serialized boolean, read with the parser
                        // that matches the session.
                        success = SerializationHelpers.DeserializeObjectFromXmlString<bool>(response);
                    }
                    else
                    {
                        success = JsonConvert.DeserializeObject<bool>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return success;
        }

    }
}
