using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.DataModel.Core.Aquarium;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Aquarium
{
    /// <summary>
    /// Describes a treatment and the presentations attached to it for the AquariumMisario TV app.
    /// </summary>
    [DataContract]
    public class AquariumTreatment : IAquariumTreatment, IXmlSerializable
    {
        /// <summary>
        /// The list is created up front so that ReadXml can Add to it without a null check.
        /// Assigning null through the setter makes both ReadXml and WriteXml throw into their catch
        /// blocks.
        /// </summary>
        List<String> _PresentationIDs = new List<String>();

        /// <summary>
        /// Gets or sets the unique ID of this treatment.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute]
        [JsonProperty("ID")]
        public String ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute]
        [JsonProperty("Name")]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the attached presentation IDs.
        /// </summary>
        /// <value>The presentation IDs.</value>
        [XmlElement]
        [JsonProperty("PresentationIDs")]
        public List<String> PresentationIDs { get { return _PresentationIDs; } set { _PresentationIDs = value; } }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null from this method, 
        /// and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                Name = SerializationHelpers.GetAttributeStr("Name", reader);

                // This expects the layout WriteXml produces: a PresentationIDs element holding
                // "string" children. Each loop pass steps onto the start tag, then the text, then
                // past the end tag.
                if (reader.Read() && reader.IsStartElement("PresentationIDs"))
                {
                    bool xListEmpty = reader.IsEmptyElement;
                    while (reader.Read() && reader.IsStartElement("string"))
                    {
                        // An empty "string" element has no text node, so it is skipped and adds
                        // nothing. IDs are appended to any already in the list, so reading into an
                        // instance that was already filled gives duplicates.
                        if (reader.Read() && reader.HasValue)
                        {
                            String xID = reader.Value;
                            PresentationIDs.Add(xID);
                            reader.Read();
                        }
                    }

                    // This closes PresentationIDs. The check below closes the treatment element
                    // itself so the caller's reader moves past it.
                    if (!xListEmpty)
                        reader.ReadEndElement();
                }

                if (!reader.IsEmptyElement)
                    reader.ReadEndElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("Name", Name);

                // An empty list still writes an empty PresentationIDs element, which ReadXml
                // handles by adding no IDs.
                writer.WriteStartElement("PresentationIDs");
                foreach (String xID in _PresentationIDs)
                    writer.WriteElementString("string", xID);
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
