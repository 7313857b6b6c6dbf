/*
 * Fills LanguageStyleID and ValueStr from attributes of the current XML element through
 * SerializationHelpers; JSON maps both by property name.
 */
using System;
using System.Xml.Serialization;
using MineVik.Utility;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;
using Newtonsoft.Json;
using System.Xml.Schema;

namespace MineVik.DataModel.Questionnaire
{
    /// <summary>
    /// A question's text in one language style. XML is read-only, like AnswerValue.
    /// </summary>
    public class QuestionValue : IXmlSerializable
    {
        [XmlAttribute()]
        [JsonProperty("ValueStr")]
        public string ValueStr { get; set; }

        [XmlAttribute()]
        [JsonProperty("LanguageStyleID")]
        public string LanguageStyleID { get; set; }

        public XmlSchema GetSchema()
        {
            // No schema is offered, which IXmlSerializable allows.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                LanguageStyleID = SerializationHelpers.GetAttributeStr("LanguageStyleID", reader);
                ValueStr = SerializationHelpers.GetAttributeStr("ValueStr", reader);
            }
            catch (Exception err)
            {
                // Failures go to the shared handler instead of propagating, so LanguageStyleID may
                // be set while ValueStr is not.
                ExceptionHandler.HandleException(err, true);
            }
        }

        /// <summary>
        /// Writes no attributes or content, so the element the serializer opens stays empty.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
        }
    }
}
