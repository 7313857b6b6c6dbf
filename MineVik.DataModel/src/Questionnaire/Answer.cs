/*
 * Holds one questionnaire answer option: its flags, age bounds, gender filter and texts per
 * language style, loaded from XML by ReadXml or from JSON by Newtonsoft.Json. Both load paths
 * build AnswerValues as a dictionary keyed by LanguageStyleID from a flat list, dropping entries
 * without a style ID and keeping only the first entry per ID. The JSON converter turns the
 * dictionary back into a flat array on write. GetAnswerValue reads that dictionary and, when a
 * style is missing, falls back in the order given by LanguageStyleCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using Newtonsoft.Json;
using MineVik.Utility;

namespace	MineVik.DataModel.Questionnaire
{
    public class Answer : IXmlSerializable
    {
        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("QuestionID")]
        public string QuestionID { get; set; }

        [XmlAttribute]
        [JsonProperty("OldID")]
        public string OldID { get; set; }

        [XmlAttribute]
        [JsonProperty("Code")]
        public string Code { get; set; }

        [XmlAttribute]
        [JsonProperty("ShowOnTreatmentCard")]
        public bool ShowOnTreatmentCard { get; set; }

        [XmlAttribute]
        [JsonProperty("IsDiagnosisCode")]
        public bool IsDiagnosisCode { get; set; }

        [XmlAttribute]
        [JsonProperty("ShowOnInsuranceForm")]
        public bool ShowOnInsuranceForm { get; set; }

        [XmlAttribute]
        [JsonProperty("IsTreatmentCode")]
        public bool IsTreatmentCode { get; set; }

        [XmlAttribute]
        [JsonProperty("ExcludeFromLetters")]
        public bool ExcludeFromLetters { get; set; }

        [XmlAttribute]
        [JsonProperty("ExcludeFromAnywhereMisario")]
        public bool ExcludeFromAnywhereMisario { get; set; }

        [XmlAttribute]
        [JsonProperty("Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute]
        [JsonProperty("Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute]
        [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }

        [XmlAttribute]
        [JsonProperty("MinAge")]
        public int MinAge { get; set; }  

        [XmlAttribute]
        [JsonProperty("MaxAge")]
        public int MaxAge { get; set; }

        [XmlAttribute]
        [JsonProperty("Index")]
        public int Index { get; set; }

        [XmlAttribute]
        [JsonProperty("AppliesToGender")]
        public eToGender AppliesToGender { get; set; }

        /// <summary>
        /// Keyed by each value's LanguageStyleID; in JSON it travels as an array through
        /// AnswerValuesListToDictionaryConverter rather than as a JSON object.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("AnswerValues")]
        [JsonConverter(typeof(AnswerValuesListToDictionaryConverter))]
        public Dictionary<string, AnswerValue> AnswerValues { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the answer's start element: all attributes are read from it first,
        /// and only then does XNode.ReadFrom consume the whole element with its children, leaving
        /// the reader past it.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                QuestionID = SerializationHelpers.GetAttributeStr("QuestionID", reader);
                OldID = SerializationHelpers.GetAttributeStr("OldID", reader);
                Code = SerializationHelpers.GetAttributeStr("Code", reader);
                ShowOnTreatmentCard = SerializationHelpers.GetAttributeBool("ShowOnTreatmentCard", reader);
                IsDiagnosisCode = SerializationHelpers.GetAttributeBool("IsDiagnosisCode", reader);
                ShowOnInsuranceForm = SerializationHelpers.GetAttributeBool("ShowOnInsuranceForm", reader);
                IsTreatmentCode = SerializationHelpers.GetAttributeBool("IsTreatmentCode", reader);
                ExcludeFromLetters = SerializationHelpers.GetAttributeBool("ExcludeFromLetters", reader);
                ExcludeFromAnywhereMisario = SerializationHelpers.GetAttributeBool("ExcludeFromAnywhereMisario", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                MinAge = SerializationHelpers.GetAttributeInt("MinAge", reader);
                MaxAge = SerializationHelpers.GetAttributeInt("MaxAge", reader);
                Index = SerializationHelpers.GetAttributeInt("Index", reader);
                AppliesToGender = SerializationHelpers.GetAttributeEnum<eToGender>("AppliesToGender", reader);

                // Descendants matches AnswerValue elements in this namespace at any depth, so they
                // are found whether or not a wrapper element encloses them.
                var xtables = (System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement).Descendants(System.Xml.Linq.XName.Get("AnswerValue", "http://www.lanririx.com")).ToList();
                // Created anew on each read, so values from an earlier read are replaced, not
                // merged.
                AnswerValues = new Dictionary<string, AnswerValue>();
                foreach (var xtable in xtables)
                {
                    AnswerValue item = SerializationHelpers.DeserializeObjectFromXElement<AnswerValue>(xtable, "http://www.lanririx.com");

                    // Items without a style ID cannot be keyed and are skipped; for a repeated ID
                    // the first one read wins, e.g. two values with style "en" leave only the
                    // first.
                    if (item != null && !string.IsNullOrEmpty(item.LanguageStyleID))
                    {
                        if (!AnswerValues.ContainsKey(item.LanguageStyleID))
                        {
                            AnswerValues.Add(item.LanguageStyleID, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is handed to ExceptionHandler and not rethrown here, so fields set
                // before the failure keep their new values; a failure before the dictionary is
                // created leaves AnswerValues as it was.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        /// <summary>
        /// Returns the exact match for style_id if present; otherwise it walks the cached styles in
        /// list order and returns the first one that has a value, or null if none does. Example:
        /// values exist for "de" and "fr", "en" is requested and the cache order is en, fr, de, so
        /// the "fr" value is returned.
        /// </summary>
        public AnswerValue GetAnswerValue(string style_id)
        {
            if (AnswerValues.ContainsKey(style_id))
            {
                return AnswerValues[style_id];
            }
            else
            {
                List<LanguageStyle> lang_styles = LanguageStyleCache.GetLanguageStyles();

                for (int i = 0; i < lang_styles.Count; i++)
                {
                    if (AnswerValues.ContainsKey(lang_styles[i].ID))
                    {
                        return AnswerValues[lang_styles[i].ID];
                    }
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Used through the JsonConverter attribute on AnswerValues to map between a JSON array of
    /// AnswerValue objects and the dictionary keyed by LanguageStyleID.
    /// </summary>
    public class AnswerValuesListToDictionaryConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, AnswerValue>);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            Dictionary<string, AnswerValue> ret = new Dictionary<string, AnswerValue>();

            // The token is read as a list, so the JSON must be an array; for a JSON null or an
            // empty array an empty dictionary is returned, not null.
            var temp = serializer.Deserialize<List<AnswerValue>>(reader);

            if (temp == null || temp.Count == 0)
            {
                return ret;
            }
            else
            {
                foreach (AnswerValue t in temp)
                {
                    if (!string.IsNullOrEmpty(t.LanguageStyleID))
                    {
                        if (!ret.ContainsKey(t.LanguageStyleID))
                        {
                            ret.Add(t.LanguageStyleID, t);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes only the values, in the dictionary's enumeration order; the keys are left out
        /// because ReadJson rebuilds them from each value's LanguageStyleID.
        /// </summary>
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            Dictionary<string, AnswerValue> avs = (Dictionary<string, AnswerValue>)value;

            List<AnswerValue> temp = new List<AnswerValue>();

            // A null dictionary is written as an empty array, which ReadJson reads back as an
            // empty dictionary.
            if (value == null)
            {
                serializer.Serialize(writer, temp);
                return;
            }
            else
            {
                foreach (AnswerValue av in avs.Values)
                {
                    temp.Add(av);
                }
            }

            serializer.Serialize(writer, temp);
        }
    }
}
