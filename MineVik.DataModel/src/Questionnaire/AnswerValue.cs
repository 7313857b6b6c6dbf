/*
 * Holds one answer value with its display text, language style and record-state flags. Newtonsoft
 * property attributes map it to JSON, and IXmlSerializable reads it from XML. ReadXml takes each
 * property from a same-named attribute of the reader's current element by way of
 * SerializationHelpers.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using MineVik.Utility;
using XmlReader = System.Xml.XmlReader;
using Newtonsoft.Json;
using System.Xml.Schema;

namespace MineVik.DataModel.Questionnaire
{
    public class AnswerValue : IXmlSerializable
    {
        #region properties
        [XmlAttribute()]
        [JsonProperty("ID")]
        public string ID { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("AnswerID")]
        public string AnswerID { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("ValueStr")]
        public string ValueStr { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("DisplayStr")]
        public string DisplayStr { get; set; }
        
        [XmlAttribute()]
        [JsonProperty("LanguageStyleID")]
        public string LanguageStyleID { get; set; }

        [XmlAttribute()]
        [JsonProperty("Deleted")]
        public bool Deleted { get; set; } = false;

        [XmlAttribute()]
        [JsonProperty("Dirty")]
        public bool Dirty { get; set; } = false;

        [XmlAttribute()]
        [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; } = false;
        
        /// <summary>
        /// Not taken from XML: ReadXml sets it to -1 instead of reading an attribute, which
        /// overwrites any earlier value whenever the read gets that far.
        /// </summary>
        [XmlAttribute()]
        [JsonProperty("DateTimeHolder")]
        public int DateTimeHolder { get; set; }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// All assignments run in order inside one try block. If a helper throws, properties set
        /// before the failure keep their new values and the rest keep their old ones.
        /// DateTimeHolder is then not reset, and the error is passed to
        /// ExceptionHandler.HandleException rather than rethrown by this method.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {            
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                DisplayStr = SerializationHelpers.GetAttributeStr("DisplayStr", reader);
                LanguageStyleID = SerializationHelpers.GetAttributeStr("LanguageStyleID", reader);
                ValueStr = SerializationHelpers.GetAttributeStr("ValueStr", reader);
                AnswerID = SerializationHelpers.GetAttributeStr("AnswerID", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);                
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);    
                DateTimeHolder = -1;
            }
            catch (Exception err)
            {

                ExceptionHandler.HandleException(err, true);
            }

            
        }

        public void WriteXml(XmlWriter writer)
        {
            

        }
        #endregion
    }
}
