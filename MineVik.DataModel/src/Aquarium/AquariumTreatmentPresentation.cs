using System;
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
    /// Links a treatment to a presentation utilized in the AquariumMisario TV app.
    /// </summary>
    [DataContract]
    public class AquariumTreatmentPresentation : IAquariumTreatmentPresentation, IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the unique ID for the treatment.
        /// </summary>
        /// <value>The treatment ID.</value>
        [XmlAttribute]
        [JsonProperty("TreatmentID")]
        public String TreatmentID { get; set; }

        /// <summary>
        /// Gets or sets the presentation ID attached to the treatment.
        /// </summary>
        /// <value>The presentation ID.</value>
        [XmlAttribute]
        [JsonProperty("PresentationID")]
        public String PresentationID { get; set; }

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
            // Only attributes are read, and the reader is not moved past this element. The caller
            // must advance over it, unlike AquariumPresentation, which consumes its own element.
            try
            {
                // A missing attribute gives whatever GetAttributeStr returns for absent input. Any
                // exception is reported through ExceptionHandler and not rethrown.
                TreatmentID = SerializationHelpers.GetAttributeStr("TreatmentID", reader);
                PresentationID = SerializationHelpers.GetAttributeStr("PresentationID", reader);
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
                // Null IDs are written as empty attributes, so a link with a missing side comes
                // back as empty strings and not as null.
                writer.WriteAttributeString("TreatmentID", TreatmentID);
                writer.WriteAttributeString("PresentationID", PresentationID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
