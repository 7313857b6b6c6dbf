using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.DataModel.Core.Aquarium;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Aquarium
{
    /// <summary>
    /// Describes a presentation utilized in the AquariumMisario TV app.
    /// </summary>
    [DataContract]
    public class AquariumPresentation : IAquariumPresentation, IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the unique ID for the item.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute]
        [JsonProperty("ID")]
        public String ID { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute]
        [JsonProperty("Description")]
        public String Description { get; set; }

        /// <summary>
        /// Gets or sets the keywords for this item.
        /// </summary>
        /// <value>The keywords.</value>
        [XmlAttribute]
        [JsonProperty("Keywords")]
        public String Keywords { get; set; }

        /// <summary>
        /// Gets or sets the thumb image.
        /// </summary>
        /// <value>The thumb image.</value>
        [XmlElement]
        [JsonProperty("ThumbImage")]
        public Byte[] ThumbImage { get; set; }

        /// <summary>
        /// Gets or sets the name of the thumb file.
        /// </summary>
        /// <value>The name of the thumb file.</value>
        [XmlAttribute]
        [JsonProperty("ThumbFileName")]
        public String ThumbFileName { get; set; }

        /// <summary>
        /// Gets or sets the last modification time of the thumb image.
        /// </summary>
        /// <value>The thumb image's last modified timestamp.</value>
        [XmlAttribute]
        [JsonProperty("ThumbImageLastModified")]
        public DateTime ThumbImageLastModified { get; set; }

        /// <summary>
        /// Gets or sets the type of the media.
        /// </summary>
        /// <value>The type of the media.</value>
        [XmlAttribute]
        [JsonProperty("MediaType")]
        public enumPresentationMediaType MediaType { get; set; }

        /// <summary>
        /// Gets or sets the name of the media file.
        /// </summary>
        /// <value>The name of the media file.</value>
        [XmlAttribute]
        [JsonProperty("MediaFileName")]
        public String MediaFileName { get; set; }

        /// <summary>
        /// Gets or sets the media file's last modified timestamp.
        /// </summary>
        /// <value>The media file last modified timestamp.</value>
        [XmlAttribute]
        [JsonProperty("MediaFileLastModified")]
        public DateTime MediaFileLastModified { get; set; }

        /// <summary>
        /// Gets or sets the media timepoint.
        /// </summary>
        /// <value>The timepoint.</value>
        [XmlAttribute]
        [JsonProperty("Timepoint")]
        public String Timepoint { get; set; }

        /// <summary>
        /// Gets or sets the type of the misario image.
        /// </summary>
        /// <value>The type of the misario image.</value>
        [XmlAttribute]
        [JsonProperty("MisarioImageType")]
        public String MisarioImageType { get; set; }

        /// <summary>
        /// Gets or sets the misario image type num.
        /// </summary>
        /// <value>The misario image number.</value>
        [JsonProperty("MisarioImageTypeNum")]
        public String MisarioImageTypeNum { get; set; }

        /// <summary>
        /// Gets or sets the misario image.
        /// </summary>
        /// <value>The misario image.</value>
        [XmlAttribute]
        [JsonProperty("MisarioImage")]
        public Int32 MisarioImage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this presentation is custom content.
        /// </summary>
        /// <value><c>true</c> if this presentation is custom content; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [JsonProperty("IsCustomContent")]
        public Boolean IsCustomContent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this presentation is part of Misario source content.
        /// </summary>
        /// <value><c>true</c> if this presentation is part of the source Misario content; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [JsonProperty("IsVendorSupplied")]
        public Boolean IsVendorSupplied { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this presentation is hidden.
        /// </summary>
        /// <value><c>true</c> if this presentation is hidden; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [JsonProperty("IsHidden")]
        public Boolean IsHidden { get; set; }

        /// <summary>
        /// Gets or sets a link to a web resource.
        /// </summary>
        /// <value>The web link.</value>
        [XmlAttribute]
        [JsonProperty("WebLink")]
        public String WebLink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this presentation has sound.
        /// </summary>
        /// <value><c>true</c> if this presentation has sound; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [JsonProperty("HasSound")]
        public Boolean HasSound { get; set; }

        /// <summary>
        /// Gets or sets the display index.
        /// </summary>
        /// <value>The index.</value>
        [XmlAttribute]
        [JsonProperty("Index")]
        public Int32 Index { get; set; }

        /// <summary>
        /// Gets or sets the date the presentation was added to the system.
        /// </summary>
        /// <value>The date added.</value>
        [XmlAttribute]
        [JsonProperty("DateAdded")]
        public DateTime DateAdded { get; set; }

        /// <summary>
        /// Sources has no XML or JSON attribute and is neither read nor written by ReadXml or
        /// WriteXml, so it does not survive an XML round trip. It starts as null until something
        /// assigns it.
        /// </summary>
        List<IAquariumMediaFileSource> _Sources;
        public List<IAquariumMediaFileSource> Sources { get { return _Sources; } set { _Sources = value; } }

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
            // Any failure part way through is passed to ExceptionHandler.HandleException and not
            // rethrown. The properties read before the failure keep their new values and the rest
            // keep their old ones.
            try
            {
                // Every attribute must be read before XNode.ReadFrom below, because that call
                // moves the reader past the element and its attributes are no longer available.
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                Keywords = SerializationHelpers.GetAttributeStr("Keywords", reader);
                MediaFileLastModified = SerializationHelpers.GetAttributeDate("MediaFileLastModified", reader);
                MediaFileName = SerializationHelpers.GetAttributeStr("MediaFileName", reader);
                // MediaType is stored as its integer value, matching WriteXml. Reordering or
                // renumbering enumPresentationMediaType changes what saved files mean.
                MediaType = (enumPresentationMediaType)SerializationHelpers.GetAttributeInt("MediaType", reader);
                ThumbFileName = SerializationHelpers.GetAttributeStr("ThumbFileName", reader);
                ThumbImageLastModified = SerializationHelpers.GetAttributeDate("ThumbImageLastModified", reader);
                Timepoint = SerializationHelpers.GetAttributeStr("Timepoint", reader);
                MisarioImageType = SerializationHelpers.GetAttributeStr("MisarioImageType", reader);
                MisarioImage = SerializationHelpers.GetAttributeInt("MisarioImage", reader);
                // MisarioImageTypeNum has no XmlAttribute, but it is still read and written here
                // because custom ReadXml and WriteXml take over the attribute-driven mapping.
                MisarioImageTypeNum = SerializationHelpers.GetAttributeStr("MisarioImageTypeNum", reader);
                IsCustomContent = SerializationHelpers.GetAttributeBool("IsCustomContent", reader);
                IsVendorSupplied = SerializationHelpers.GetAttributeBool("IsVendorSupplied", reader);
                IsHidden = SerializationHelpers.GetAttributeBool("IsHidden", reader);
                WebLink = SerializationHelpers.GetAttributeStr("WebLink", reader);
                HasSound = SerializationHelpers.GetAttributeBool("HasSound", reader);
                Index = SerializationHelpers.GetAttributeInt("Index", reader);
                DateAdded = SerializationHelpers.GetAttributeDate("DateAdded", reader);

                // This consumes the whole element, including its end tag, so the caller's reader
                // ends up after this presentation. If the reader is not on an element, the cast
                // gives null and the next line throws into the catch.
                XElement elem = XNode.ReadFrom(reader) as XElement;
                String thumbImageStr = null;

                // WriteXml emits a ThumbImage element only when ThumbImage is not null. When the
                // element is absent, ThumbImage keeps its old value.
                XElement thumbImageElem = elem.Element("ThumbImage");
                if (thumbImageElem != null)
                {
                    thumbImageStr = thumbImageElem.Value;
                    // An empty ThumbImage element gives null instead of an empty array. Text that
                    // is not valid Base64 throws FormatException, which the catch handles.
                    ThumbImage = !String.IsNullOrEmpty(thumbImageStr) ? Convert.FromBase64String(thumbImageStr) : null;
                }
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
                // WriteAttributeString with a null value writes an empty attribute. Null strings
                // can therefore come back as empty strings, depending on
                // SerializationHelpers.GetAttributeStr.
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("Description", Description);
                writer.WriteAttributeString("Keywords", Keywords);
                // Dates are written through ToUTCTimeString, while AquariumSettings uses
                // ToUTCTimeStringNoOffset. GetAttributeDate has to parse both forms.
                writer.WriteAttributeString("MediaFileLastModified", DataHelpers.ToUTCTimeString(MediaFileLastModified));
                writer.WriteAttributeString("MediaFileName", MediaFileName);
                writer.WriteAttributeString("MediaType", ((Int32)MediaType).ToString());
                writer.WriteAttributeString("ThumbFileName", ThumbFileName);
                writer.WriteAttributeString("ThumbImageLastModified", DataHelpers.ToUTCTimeString(ThumbImageLastModified));
                writer.WriteAttributeString("Timepoint", Timepoint);
                writer.WriteAttributeString("MisarioImageType", MisarioImageType);
                writer.WriteAttributeString("MisarioImage", MisarioImage.ToString());
                writer.WriteAttributeString("MisarioImageTypeNum", MisarioImageTypeNum);
                // Boolean.ToString writes "True" or "False", so GetAttributeBool must accept that
                // capitalised form.
                writer.WriteAttributeString("IsCustomContent", IsCustomContent.ToString());
                writer.WriteAttributeString("IsVendorSupplied", IsVendorSupplied.ToString());
                writer.WriteAttributeString("IsHidden", IsHidden.ToString());
                writer.WriteAttributeString("WebLink", WebLink);
                writer.WriteAttributeString("HasSound", HasSound.ToString());
                writer.WriteAttributeString("Index", Index.ToString());
                writer.WriteAttributeString("DateAdded", DataHelpers.ToUTCTimeString(DateAdded));
                if (ThumbImage != null)
                    writer.WriteElementString("ThumbImage", Convert.ToBase64String(ThumbImage));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
