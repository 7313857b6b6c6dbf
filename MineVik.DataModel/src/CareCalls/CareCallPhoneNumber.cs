/*
 * Holds one phone number entry and converts it to and from XML by hand through IXmlSerializable.
 * The entry covers the owning entity, the phone's own entity and relationship, the number, its
 * type, notes and an SMS flag. ReadXml pulls each of the twelve attributes through
 * SerializationHelpers by name, then leaves the reader after the element. WriteXml writes the same
 * twelve names, so the attribute names in the two methods must stay identical or a round trip
 * silently loses that field. Errors in either direction are handed to
 * ExceptionHandler.HandleException and swallowed, so callers never see an exception from
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using MineVik.DataModel.Core.CareCalls;
using MineVik.Utility;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MineVik.DataModel.CareCalls
{
    /// <summary>
    /// Plain record with no change notification. Every property is both an XML attribute and a
    /// JsonProperty, so the two formats carry the same fields.
    /// </summary>
    [DataContract]
    public class CareCallPhoneNumber: ICareCallPhoneNumber, IXmlSerializable
    {

        /// <summary>
        /// The ID and type code are stored as separate attributes, and so are PhoneEntityID and
        /// PhoneEntityTypeCode. Renaming one side of a pair changes the XML and JSON names
        /// independently of the other.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("EntityID")]
        public string EntityID { get; set; }
        [XmlAttribute]
        [JsonProperty("EntityTypeCode")]
        public string EntityTypeCode { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneEntityID")]
        public string PhoneEntityID { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneEntityTypeCode")]
        public string PhoneEntityTypeCode { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneEntityName")]
        public string PhoneEntityName { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneEntityIndexName")]
        public string PhoneEntityIndexName { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneEntityRelationship")]
        public string PhoneEntityRelationship { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneNumberID")]
        public string PhoneNumberID { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneType")]
        public string PhoneType { get; set; }
        [XmlAttribute]
        [JsonProperty("PhoneNumberNotes")]
        public string PhoneNumberNotes { get; set; }
        /// <summary>
        /// bool.ToString writes this as "True" or "False".
        /// </summary>
        [XmlAttribute]
        [JsonProperty("UseForSMS")]
        public bool UseForSMS { get; set; }


        #region IXMLSerializable

        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null; the layout lives in ReadXml and WriteXml.
            return null;
        }
        /// <summary>
        /// Only attributes are read. The reader is then moved past the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Each lookup passes the attribute name, so the order of attributes in the
                // incoming XML does not matter. The order here only decides which properties are
                // already updated when a later lookup throws.
                EntityID = SerializationHelpers.GetAttributeStr("EntityID", reader);
                EntityTypeCode = SerializationHelpers.GetAttributeStr("EntityTypeCode", reader);
                PhoneEntityID = SerializationHelpers.GetAttributeStr("PhoneEntityID", reader);
                PhoneEntityTypeCode = SerializationHelpers.GetAttributeStr("PhoneEntityTypeCode", reader);
                PhoneEntityName = SerializationHelpers.GetAttributeStr("PhoneEntityName", reader);
                PhoneEntityIndexName = SerializationHelpers.GetAttributeStr("PhoneEntityIndexName", reader);
                PhoneEntityRelationship = SerializationHelpers.GetAttributeStr("PhoneEntityRelationship", reader);
                PhoneNumberID = SerializationHelpers.GetAttributeStr("PhoneNumberID", reader);
                PhoneNumber = SerializationHelpers.GetAttributeStr("PhoneNumber", reader);
                PhoneType = SerializationHelpers.GetAttributeStr("PhoneType", reader);
                PhoneNumberNotes = SerializationHelpers.GetAttributeStr("PhoneNumberNotes", reader);
                UseForSMS = SerializationHelpers.GetAttributeBool("UseForSMS", reader);
                // MoveToElement returns the reader to the element node in case it was left on an
                // attribute. Skip then advances past the whole element, including any content.
                // Without these two calls, the enclosing serializer would find the reader still on
                // this element.
                reader.MoveToElement();
                reader.Skip();
            }
            catch (Exception ex)
            {
                // Failures go to the shared handler instead of propagating. Properties read before
                // the failing attribute keep their new values, and later ones keep their old
                // values.
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Writes only attributes onto the element that the calling serializer has already opened.
        /// No child content or end tag is written here, which is why ReadXml can skip the element
        /// without reading anything inside it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // XmlWriter writes a null string as an empty attribute value. A property left null
                // therefore comes back through ReadXml as the helper's reading of an empty
                // attribute, not of a missing one.
                writer.WriteAttributeString("EntityID", this.EntityID);
                writer.WriteAttributeString("EntityTypeCode", this.EntityTypeCode);
                writer.WriteAttributeString("PhoneEntityID", this.PhoneEntityID);
                writer.WriteAttributeString("PhoneEntityTypeCode", this.PhoneEntityTypeCode);
                writer.WriteAttributeString("PhoneEntityName", this.PhoneEntityName);
                writer.WriteAttributeString("PhoneEntityIndexName", this.PhoneEntityIndexName);
                writer.WriteAttributeString("PhoneEntityRelationship", this.PhoneEntityRelationship);
                writer.WriteAttributeString("PhoneNumberID", this.PhoneNumberID);
                writer.WriteAttributeString("PhoneNumber", this.PhoneNumber);
                writer.WriteAttributeString("PhoneType", this.PhoneType);
                writer.WriteAttributeString("PhoneNumberNotes", this.PhoneNumberNotes);
                writer.WriteAttributeString("UseForSMS", this.UseForSMS.ToString());
            }
            catch (Exception ex)
            {
                // A write that fails midway leaves the attributes already written in the output.
                ExceptionHandler.HandleException(ex, true);
            }
        }



        #endregion
    }
}
