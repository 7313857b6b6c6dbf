/*
 * Represents a named layout made of positioned images, with hand-written XML and custom JSON
 * conversion. The stored Name uses tokens such as &co; and &fs; in place of certain characters.
 * ReadXml and the name converter turn those tokens back into characters when reading, while both
 * writers emit Name unchanged. In XML, layout images sit under a LayoutImages wrapper and are read
 * one by one through LayoutImage's own ReadXml. In JSON, the list converter switches between the
 * interface list and the concrete LayoutImage class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;
using MineVik.DataModel.Core.Images;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Images
{
    [DataContract]
    public class ImageLayout : IImageLayout, IXmlSerializable
    {
        #region Public properties

        /// <summary>
        /// Only reading decodes the tokens; neither XML nor JSON writing re-encodes them, so a
        /// decoded name is written with its plain characters.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("Name")]
        [JsonConverter(typeof(LayoutNameReplaceSpecialCharactersConverter))]
        public string Name { get; set; }

        [JsonProperty("LayoutImages")]
        [JsonConverter(typeof(LayoutImageListToILayoutImageListConverter))]
        public List<ILayoutImage> LayoutImages { get; set; }

        #endregion

        #region IXmlSerializable methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XElement element;

            try
            {
                this.Name = SerializationHelpers.GetAttributeStr("Name", reader);
                // Each replacement produces a single character that is not & or ;, so no step can
                // create a new token and the order of these replacements does not matter; for
                // example, A&co;B&fs;C becomes A:B/C.
                this.Name = this.Name.Replace("&lt;", "<");
                this.Name = this.Name.Replace("&gt;", ">");
                this.Name = this.Name.Replace("&co;", ":");
                this.Name = this.Name.Replace("&dq;", "\"");
                this.Name = this.Name.Replace("&pi;", "|");
                this.Name = this.Name.Replace("&qm;", "?");
                this.Name = this.Name.Replace("&bs;", "\\");
                this.Name = this.Name.Replace("&fs;", "/");
                this.Name = this.Name.Replace("&as;", "*");

                // ReadFrom consumes the element; if the LayoutImages child is missing, the
                // Descendants call on null throws and LayoutImages keeps its old value.
                element = XNode.ReadFrom(reader) as XElement;
                var innerData = element.Element("LayoutImages").Descendants("LayoutImage");
                this.LayoutImages = new List<ILayoutImage>();
                foreach (var item in innerData)
                {
                    // Each LayoutImage element is turned back into a string and parsed into the
                    // concrete class, whose own ReadXml reads only its attributes.
                    var layoutImage = SerializationHelpers.DeserializeObjectFromXmlString<LayoutImage>(item.ToString());
                    this.LayoutImages.Add(layoutImage);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                writer.WriteAttributeString("Name", this.Name);

                writer.WriteStartElement("LayoutImages");
                // A null list still produces an empty LayoutImages wrapper, which ReadXml reads as
                // an empty list.
                if (this.LayoutImages != null)
                {
                    foreach (ILayoutImage li in this.LayoutImages)
                    {
                        // The serializer uses each item's runtime type, because XmlSerializer
                        // cannot serialize the ILayoutImage interface.
                        XmlSerializer liSerializer = new XmlSerializer(li.GetType());
                        liSerializer.Serialize(writer, li, ns);
                    }
                }
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Used on ImageLayout.Name: reading a name replaces the same tokens that ImageLayout.ReadXml
    /// handles, and writing passes the string through unchanged.
    /// </summary>
    public class LayoutNameReplaceSpecialCharactersConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var name = serializer.Deserialize<string>(reader);
            // Null and empty names are returned as they are, without any replacement.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            name = name.Replace("&lt;", "<");
            name = name.Replace("&gt;", ">");
            name = name.Replace("&co;", ":");
            name = name.Replace("&dq;", "\"");
            name = name.Replace("&pi;", "|");
            name = name.Replace("&qm;", "?");
            name = name.Replace("&bs;", "\\");
            name = name.Replace("&fs;", "/");
            name = name.Replace("&as;", "*");

            return name;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }

    public class LayoutImageListToILayoutImageListConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<ILayoutImage>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var li = new List<ILayoutImage>();
            // The JSON array is read as concrete LayoutImage objects; a null or empty array gives
            // an empty list.
            var innerData = serializer.Deserialize<List<LayoutImage>>(reader);
            if (innerData == null || innerData.Count == 0)
            {
                return li;
            }

            foreach (var item in innerData)
            {
                li.Add(item);
            }

            return li;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<ILayoutImage> li = (List<ILayoutImage>)value;

            var layoutImagesDataList = new List<LayoutImage>();

            if (value == null)
            {
                serializer.Serialize(writer, layoutImagesDataList);
                return;
            }

            foreach (var item in li)
            {
                // Every item must be a LayoutImage, or this cast throws InvalidCastException; a
                // null list is written as an empty array.
                layoutImagesDataList.Add((LayoutImage)item);
            }

            serializer.Serialize(writer, layoutImagesDataList);
        }
    }

}
