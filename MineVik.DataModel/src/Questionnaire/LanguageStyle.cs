/*
 * Holds one language style, read from XML attributes through SerializationHelpers or from JSON by
 * property name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Questionnaire
{
    public class LanguageStyle : IXmlSerializable
    {
        #region Attributes

        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("OldID")]
        public string OldID { get; set; }

        [XmlAttribute]
        [JsonProperty("Description")]
        public string Description { get; set; }

        [XmlAttribute]
        [JsonProperty("Code")]
        public string Code { get; set; }

        #endregion

        #region Must Implements

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                OldID = SerializationHelpers.GetAttributeStr("OldID", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                Code = SerializationHelpers.GetAttributeStr("Code", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            // MoveToElement leaves any attribute the reader sits on, and Skip then moves past the
            // element and its children, so the calling serializer goes on with the next sibling
            // instead of reading this element again.
            reader.MoveToElement();
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        #endregion
    }

}
