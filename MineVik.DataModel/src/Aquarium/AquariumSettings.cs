using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Aquarium
{
    /// <summary>
    /// Provides settings related to downloading presentations utilized in the AquariumMisario TV app.
    /// </summary>
    [DataContract]
    public class AquariumSettings : IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the date of the last presentation refresh.
        /// </summary>
        /// <value>The last refresh.</value>
        [XmlAttribute]
        [JsonProperty("LastRefresh")]
        public DateTime LastRefresh { get { return _LastRefresh; } set { _LastRefresh = value; } }
        /// <summary>
        /// The default is 30 December 1899, which lets a settings object that has never been loaded
        /// compare as older than any real refresh time. Read failures also leave this default in
        /// place.
        /// </summary>
        private DateTime _LastRefresh = new DateTime(1899, 12, 30);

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
                // This writes the backing field directly, so any logic later added to the
                // LastRefresh setter is skipped while loading.
                _LastRefresh = SerializationHelpers.GetAttributeDate("LastRefresh", reader);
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
                // This uses the no-offset format, unlike the dates in AquariumPresentation.
                // Changing it would require GetAttributeDate to accept the new form.
                writer.WriteAttributeString("LastRefresh", DataHelpers.ToUTCTimeStringNoOffset(_LastRefresh));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
