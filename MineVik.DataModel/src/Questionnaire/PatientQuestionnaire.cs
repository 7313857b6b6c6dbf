/*
 * Models a patient's filled-in questionnaire: identifiers, employee and online-status fields,
 * record-state flags, four dates, and the answers grouped first by question ID and then by answer
 * ID. Both input paths build the same grouping: ReadXml from nested PatientAnswer elements, and
 * PatientAnswerListToNestedDictionaryConverter from a flat JSON array. WriteXml and the
 * converter's WriteJson flatten it back into a plain sequence of answers. In both XML methods a
 * DateLocked other than default(DateTime) forces WriteLockRecord to true, and errors are caught
 * and handed to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using MineVik.Utility;
using Newtonsoft.Json;
using System.Xml.Schema;
using System.Xml.Linq;

namespace MineVik.DataModel.Questionnaire
{
    public class PatientQuestionnaire : IXmlSerializable
    {
        #region properties
        [XmlAttribute()]
        [JsonProperty("ID")]
        public string ID { get; set; } 
       
        [XmlAttribute()]
        [JsonProperty("PatientID")]
        public string PatientID { get; set; } 
        
        [XmlAttribute()]
        [JsonProperty("QuestionnaireID")]
        public string QuestionnaireID { get; set; } 
        
        [XmlAttribute()]
        [JsonProperty("TimePointID")]
        public string TimePointID { get; set; } 
        
        [XmlAttribute()]
        [JsonProperty("CreatedByEmployeeID")]
        public string CreatedByEmployeeID { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("UpdatedByEmployeeID")]
        public string UpdatedByEmployeeID { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("LockedByEmployeeID")]
        public string LockedByEmployeeID { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("OldID")]
        public string OldID { get; set; }

        [XmlAttribute()]
        [JsonProperty("OnlineStatus")]
        public string OnlineStatus { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("OnlineLanguageStyleID")]
        public string OnlineLanguageStyleID { get; set; }
        
        /// <summary>
        /// Not read from XML. ReadXml only ever turns it on, when DateLocked is set, so on a fresh
        /// object it stays false for an unlocked record.
        /// </summary>
        [XmlAttribute()]
        [JsonProperty("WriteLockRecord")]
        public bool WriteLockRecord { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("Dirty")]
        public bool Dirty { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("Deleted")]
        public bool Deleted { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("PublishOnline")]
        public bool PublishOnline { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("DateCreated")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateCreated { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("DateUpdated")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateUpdated { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("OnlineSubmissionDate")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime OnlineSubmissionDate { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("DateLocked")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateLocked { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("Source")]
        public eSource Source { get; set; }

        /// <summary>
        /// The outer key is QuestionID and the inner key is AnswerID, with the empty string
        /// standing for an answer that has no AnswerID. Only the first answer seen for each pair is
        /// kept. Example: answers (Q1,A1), (Q1,A2), (Q1,A1), (Q2,no AnswerID) give Q1 with A1 and
        /// A2, and Q2 with one empty-string entry; the second Q1/A1 is dropped. The XmlAttribute
        /// marker does not shape XML output, because the class writes its own XML.
        /// </summary>
        [XmlAttribute()]
        [JsonProperty("PatientAnswers")]
        [JsonConverter(typeof(PatientAnswerListToNestedDictionaryConverter))]
        public Dictionary<string, Dictionary<string, PatientAnswer>> PatientAnswers { get; set; }

        #endregion

        #region XmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the questionnaire attributes and its nested PatientAnswer elements.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // The attributes must be read before XNode.ReadFrom below, because that call consumes
            // the whole current element and moves the reader past it.
            try
            {                              
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                PatientID = SerializationHelpers.GetAttributeStr("PatientID", reader);
                QuestionnaireID = SerializationHelpers.GetAttributeStr("QuestionnaireID", reader);
                TimePointID = SerializationHelpers.GetAttributeStr("TimePointID", reader);
                CreatedByEmployeeID = SerializationHelpers.GetAttributeStr("CreatedByEmployeeID", reader);
                UpdatedByEmployeeID = SerializationHelpers.GetAttributeStr("UpdatedByEmployeeID", reader);
                LockedByEmployeeID = SerializationHelpers.GetAttributeStr("LockedByEmployeeID", reader);
                OldID = SerializationHelpers.GetAttributeStr("OldID", reader);
                OnlineStatus = SerializationHelpers.GetAttributeStr("OnlineStatus", reader);
                OnlineLanguageStyleID = SerializationHelpers.GetAttributeStr("OnlineLanguageStyleID", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                PublishOnline = SerializationHelpers.GetAttributeBool("PublishOnline", reader);
                DateCreated = SerializationHelpers.GetAttributeDate("DateCreated", reader);
                DateUpdated = SerializationHelpers.GetAttributeDate("DateUpdated", reader);
                OnlineSubmissionDate = SerializationHelpers.GetAttributeDate("OnlineSubmissionDate", reader);
                DateLocked = SerializationHelpers.GetAttributeDate("DateLocked", reader);
                // Any DateLocked other than default(DateTime) counts as locked. WriteLockRecord is
                // never cleared here, so a true value from before the read survives.
                if (DateLocked != default(DateTime)) {
                    WriteLockRecord = true;
                }
                Source = SerializationHelpers.GetAttributeEnum<eSource>("Source", reader);
                // Loads the current element as an XElement and collects PatientAnswer elements at
                // any depth, matched only in the vendor namespace; an element of that local name
                // in another namespace is ignored. If the reader is not on an element, the as-cast
                // yields null, and the Descendants call throws into the catch below.
                List<XElement> fullAnswerList = ((XNode.ReadFrom(reader) as XElement)
                                             .Descendants(XName.Get("PatientAnswer", "http://www.vendor.example"))).ToList(); 
                // The dictionary is replaced on every read, so answers from an earlier read are
                // discarded.
                PatientAnswers = new Dictionary<string, Dictionary<string, PatientAnswer>>();
                foreach (XElement x in fullAnswerList)
                {
                    PatientAnswer pa = SerializationHelpers.DeserializeObjectFromXElement<PatientAnswer>(x, "http://www.vendor.example");
                    // A null result is skipped, leaving no entry for that element.
                    if (pa == null){
                        continue;
                    }
                    Dictionary<string, PatientAnswer> dictAnswer;
                    // A null QuestionID makes ContainsKey throw, which jumps to the catch and
                    // leaves later answers unread; answers added so far stay in PatientAnswers.
                    if (PatientAnswers.ContainsKey(pa.QuestionID))
                    {
                        dictAnswer = PatientAnswers[pa.QuestionID];
                    }
                    else
                    {
                        dictAnswer = new Dictionary<string, PatientAnswer>();
                        PatientAnswers.Add(pa.QuestionID, dictAnswer);
                    }
                    // Answers without an AnswerID share the empty-string key, so only the first of
                    // them per question is kept.
                    if (String.IsNullOrEmpty(pa.AnswerID))
                    {
                        if (dictAnswer.ContainsKey(String.Empty)==false){
                            dictAnswer.Add(String.Empty, pa);
                        }
                    }
                    else
                    {
                        // For a repeated AnswerID under one question, the first element in
                        // document order wins.
                        if (dictAnswer.ContainsKey(pa.AnswerID)==false){
                            dictAnswer.Add(pa.AnswerID, pa);
                        }
                    }
                }
            }
            catch (Exception err){
                ExceptionHandler.HandleException(err, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Every attribute must be written before WriteStartElement below, since an
                // XmlWriter accepts attributes only while the start tag is still open.
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("PatientID", PatientID);
                writer.WriteAttributeString("QuestionnaireID", QuestionnaireID);
                writer.WriteAttributeString("TimePointID", TimePointID);
                writer.WriteAttributeString("CreatedByEmployeeID", CreatedByEmployeeID);
                writer.WriteAttributeString("UpdatedByEmployeeID", UpdatedByEmployeeID);
                writer.WriteAttributeString("LockedByEmployeeID", LockedByEmployeeID);
                writer.WriteAttributeString("OldID", OldID);
                writer.WriteAttributeString("OnlineStatus", OnlineStatus);
                writer.WriteAttributeString("OnlineLanguageStyleID", OnlineLanguageStyleID);

                writer.WriteAttributeString("ExistsInDatabase", ExistsInDatabase.ToString());
                writer.WriteAttributeString("Deleted", Deleted.ToString());
                writer.WriteAttributeString("Dirty", Dirty.ToString());
                if (DateLocked != default(DateTime)){
                    WriteLockRecord = true; //a locked record is always written as write-locked
                }
                writer.WriteAttributeString("WriteLockRecord", WriteLockRecord.ToString());
                writer.WriteAttributeString("PublishOnline", PublishOnline.ToString());
                writer.WriteAttributeString("DateCreated", DataHelpers.ToUTCTimeStringNoOffset(DateCreated));
                writer.WriteAttributeString("DateUpdated", DataHelpers.ToUTCTimeStringNoOffset(DateUpdated));
                writer.WriteAttributeString("OnlineSubmissionDate", DataHelpers.ToUTCTimeStringNoOffset(OnlineSubmissionDate));
                writer.WriteAttributeString("DateLocked", DataHelpers.ToUTCTimeStringNoOffset(DateLocked));
                writer.WriteAttributeString("Source", Source.ToString());
                // Each answer becomes its own XML string, concatenated in dictionary enumeration
                // order. WriteRaw then inserts that text unescaped inside the PatientAnswers
                // element, so each string must already be well-formed XML. If PatientAnswers is
                // null, the loop throws after all attributes are written, and no PatientAnswers
                // element is emitted.
                string sPatientAnswersNoSpace = "";
                foreach (Dictionary<string, PatientAnswer> item in PatientAnswers.Values)
                {
                    foreach (PatientAnswer pa in item.Values)
                    {
                        sPatientAnswersNoSpace += SerializationHelpers.SerializeObjectToXmlString(pa, true);
                    }
                }

                writer.WriteStartElement("PatientAnswers");
                writer.WriteRaw(sPatientAnswersNoSpace);
                writer.WriteEndElement();
            }
            catch (Exception err){
                ExceptionHandler.HandleException(err, true);
            }
        }
        #endregion
    }

    /// <summary>
    /// Converts between the JSON form of PatientAnswers, a flat array of answers, and the nested
    /// question-then-answer dictionary. It applies the same keying and first-wins rules as ReadXml.
    /// </summary>
    public class PatientAnswerListToNestedDictionaryConverter : JsonConverter
    {               
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, Dictionary<string, PatientAnswer>>);
        }

        /// <summary>
        /// Reads the whole array through the serializer first and groups it afterwards. A null or
        /// empty result yields an empty dictionary rather than null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {  
            Dictionary<string, Dictionary<string, PatientAnswer>> dict = new Dictionary<string, Dictionary<string, PatientAnswer>>();
            List<PatientAnswer> patientAnswers = serializer.Deserialize<List<PatientAnswer>>(reader);
            if (patientAnswers == null || patientAnswers.Count == 0){
                return dict;
            }
            foreach (PatientAnswer pa in patientAnswers)
            {
                Dictionary<string, PatientAnswer> dictAnswer;
                // As in ReadXml, a null QuestionID throws here; nothing in this method catches it,
                // so the exception leaves the converter.
                if (dict.ContainsKey(pa.QuestionID))
                {
                    dictAnswer = dict[pa.QuestionID];
                }
                else
                {
                    dictAnswer = new Dictionary<string, PatientAnswer>();
                    dict.Add(pa.QuestionID, dictAnswer);
                }
                // The empty-string key and first-wins rule match ReadXml, so a JSON round trip
                // drops the same duplicates as an XML read.
                if (String.IsNullOrEmpty(pa.AnswerID))
                {
                    if (dictAnswer.ContainsKey(String.Empty) == false)
                    {
                        dictAnswer.Add(String.Empty, pa);
                    }
                }
                else
                {
                    if (dictAnswer.ContainsKey(pa.AnswerID) == false)
                    {
                        dictAnswer.Add(pa.AnswerID, pa);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Flattens the nested dictionary into one array in outer-then-inner enumeration order. A
        /// null value is written as an empty JSON array, not as null, so a null PatientAnswers
        /// reads back as an empty dictionary.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Dictionary<string, Dictionary<string, PatientAnswer>> dict = (Dictionary<string, Dictionary<string, PatientAnswer>>)value;
            List<PatientAnswer> patientAnswers = new List<PatientAnswer>();
            if (value == null)
            {
                serializer.Serialize(writer, patientAnswers);
                return;
            }
            foreach (Dictionary<string, PatientAnswer> dictOfPatientAnswers in dict.Values)
            {
                foreach (PatientAnswer pa in dictOfPatientAnswers.Values)
                {
                    patientAnswers.Add(pa);
                }
            }
            serializer.Serialize(writer, patientAnswers);
        }
    }

}
