/*
 * Carries one recorded answer within a patient questionnaire: string and encoded value fields,
 * state flags, an index, a time value and a list of CustomAnswer entries. It is mapped to JSON by
 * Newtonsoft.Json attributes and to XML by hand through IXmlSerializable. ReadXml and WriteXml
 * handle the same string, flag and integer attributes and carry the custom answers as child
 * elements. Neither XML method reads or writes ValueDec, ValueDate or ParentQuestionnaire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using MineVik.Utility;
using MineVik.DataModel.Core;
using Newtonsoft.Json;

namespace	MineVik.DataModel.Questionnaire
{
    public class PatientAnswer : IXmlSerializable
    {
        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("PatientQuestionnaireID")]
        public string PatientQuestionnaireID { get; set; }

        [XmlAttribute]
        [JsonProperty("AnswerID")]
        public string AnswerID { get; set; }

        [XmlAttribute]
        [JsonProperty("QuestionID")]
        public string QuestionID { get; set; }

        [XmlAttribute]
        [JsonProperty("ValueStr")]
        public string ValueStr { get; set; }

        [XmlAttribute]
        [JsonProperty("ValueDecEnc")]
        public string ValueDecEnc { get; set; }

        [XmlAttribute]
        [JsonProperty("ValueDateEnc")]
        public string ValueDateEnc { get; set; }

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
        [JsonProperty("Index")]
        public int Index { get; set; }

        [XmlAttribute]
        [JsonProperty("PatientAnswerDateTime")]
        public int PatientAnswerDateTime { get; set; }

        [XmlAttribute]
        [JsonProperty("ValueDec")]
        public decimal? ValueDec { get; set; }

        [XmlAttribute]
        [JsonProperty("ValueDate")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime ValueDate { get; set; }

        [XmlAttribute]
        [JsonProperty("PatientCustomAnswers")]
        public List<CustomAnswer> PatientCustomAnswers { get; set; }

        /// <summary>
        /// Has no XML or JSON attribute and is not set by ReadXml.
        /// </summary>
        public PatientQuestionnaire ParentQuestionnaire { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// As in Answer.ReadXml, attributes are read while the reader is on the start tag;
        /// XNode.ReadFrom then consumes the element with its children and moves past it.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                PatientQuestionnaireID = SerializationHelpers.GetAttributeStr("PatientQuestionnaireID", reader);
                AnswerID = SerializationHelpers.GetAttributeStr("AnswerID", reader);
                QuestionID = SerializationHelpers.GetAttributeStr("QuestionID", reader);
                ValueStr = SerializationHelpers.GetAttributeStr("ValueStr", reader);
                ValueDecEnc = SerializationHelpers.GetAttributeStr("ValueDecEnc", reader);
                ValueDateEnc = SerializationHelpers.GetAttributeStr("ValueDateEnc", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                Index = SerializationHelpers.GetAttributeInt("Index", reader);
                PatientAnswerDateTime = SerializationHelpers.GetAttributeInt("PatientAnswerDateTime", reader);

                // CustomAnswer elements are matched at any depth, so those inside the
                // PatientCustomAnswers wrapper that WriteXml produces are found without naming the
                // wrapper.
                var xtables = (System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement).Descendants(System.Xml.Linq.XName.Get("CustomAnswer", "http://www.lanririx.com")).ToList();
                PatientCustomAnswers = new List<CustomAnswer>();
                foreach (var xtable in xtables)
                {
                    CustomAnswer item = SerializationHelpers.DeserializeObjectFromXElement<CustomAnswer>(xtable, "http://www.lanririx.com");

                    // Null results from the helper are skipped; unlike Answer.AnswerValues,
                    // duplicates are kept and list order follows the XML.
                    if (item != null)
                    {
                        PatientCustomAnswers.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to ExceptionHandler instead of propagating, so the object can stay
                // partly filled with the fields read before the failure.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// XmlSerializer has already opened this object's element, so all attributes must be
        /// written before WriteStartElement; after it they would attach to the child element.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("QuestionID", QuestionID);
                writer.WriteAttributeString("PatientQuestionnaireID", PatientQuestionnaireID);
                writer.WriteAttributeString("ValueStr", ValueStr);
                writer.WriteAttributeString("AnswerID", AnswerID);
                writer.WriteAttributeString("ValueDecEnc", ValueDecEnc);
                writer.WriteAttributeString("ValueDateEnc", ValueDateEnc);
                // Flags are written with bool.ToString, giving "True" or "False".
                writer.WriteAttributeString("ExistsInDatabase", ExistsInDatabase.ToString());
                writer.WriteAttributeString("Deleted", Deleted.ToString());
                writer.WriteAttributeString("Dirty", Dirty.ToString());
                writer.WriteAttributeString("Index", Index.ToString());
                writer.WriteAttributeString("PatientAnswerDateTime", PatientAnswerDateTime.ToString());

                //Write the PatientCustomAnswers
                string xtables = string.Empty;

                if (this.PatientCustomAnswers != null)
                {
                    foreach (var customAnswer in this.PatientCustomAnswers)
                    {
                        // Each custom answer becomes an XML fragment from the helper; the
                        // fragments are joined in list order.
                        xtables += SerializationHelpers.SerializeObjectToXmlString(customAnswer, true);
                    }
                }

                // The wrapper is written even when the list is null or empty, giving an empty
                // PatientCustomAnswers element.
                writer.WriteStartElement(@"PatientCustomAnswers");
                // WriteRaw inserts the text without escaping or checking, so the fragments must
                // already be well-formed XML.
                writer.WriteRaw(xtables);
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                // Errors are handed to ExceptionHandler rather than thrown, so the output may stop
                // partway through the element.
                ExceptionHandler.HandleException(ex, true);
            }
        }

    }
}
