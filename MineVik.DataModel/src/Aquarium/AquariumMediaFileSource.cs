/*
 * Describes one media source (name, type code, size, compatibility code, key code, URL and
 * credentials) and maps it to and from attributes on the current XML element. WriteXml writes nine
 * attributes and turns the four int properties into text with ToString. ReadXml reads the same
 * nine back through the string and int helpers in the same order. Key has XML and JSON attributes,
 * but neither XML method reads or writes it, so it does not come through this XML round trip.
 * Exceptions in either method go to ExceptionHandler.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineVik.Utility;
using System.Runtime.Serialization;
using MineVik.DataModel.Core.Aquarium;
using Newtonsoft.Json;
namespace MineVik.DataModel.Aquarium
{
    [DataContract(Name = "AquariumMediaFileSource")]
    public class AquariumMediaFileSource : IAquariumMediaFileSource, IXmlSerializable
    {
        [XmlAttribute(AttributeName = "Name")]
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// SourceType and CompatibleOS are plain int codes, and nothing here checks them against a
        /// set of allowed values.
        /// </summary>
        [XmlAttribute(AttributeName = "SourceType")]
        [JsonProperty("SourceType")]
        public int SourceType { get; set; }

        [XmlAttribute(AttributeName = "Width")]
        [JsonProperty("Width")]
        public int Width { get; set; }

        [XmlAttribute(AttributeName = "Height")]
        [JsonProperty("Height")]
        public int Height { get; set; }

        [XmlAttribute(AttributeName = "CompatibleOS")]
        [JsonProperty("CompatibleOS")]
        public int CompatibleOS { get; set; }

        [XmlAttribute(AttributeName = "KeyCode")]
        [JsonProperty("KeyCode")]
        public string KeyCode { get; set; }

        /// <summary>
        /// A byte array; Json.NET writes byte arrays as Base64 strings.
        /// </summary>
        [XmlAttribute(AttributeName = "Key")]
        [JsonProperty("Key")]
        public byte[] Key { get; set; }

        [XmlAttribute(AttributeName = "URL")]
        [JsonProperty("URL")]
        public string URL { get; set; }

        [XmlAttribute(AttributeName = "Username")]
        [JsonProperty("Username")]
        public string Username { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        [JsonProperty("Password")]
        public string Password { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // The read order mirrors the write order below, and Key is the one property that
                // has no matching read.
                this.Name = Utility.SerializationHelpers.GetAttributeStr("Name", reader);
                this.SourceType = Utility.SerializationHelpers.GetAttributeInt("SourceType", reader);
                this.Width = Utility.SerializationHelpers.GetAttributeInt("Width", reader);
                this.Height = Utility.SerializationHelpers.GetAttributeInt("Height", reader);
                this.CompatibleOS = Utility.SerializationHelpers.GetAttributeInt("CompatibleOS", reader);
                this.KeyCode = Utility.SerializationHelpers.GetAttributeStr("KeyCode", reader);
                this.URL = Utility.SerializationHelpers.GetAttributeStr("URL", reader);
                this.Username = Utility.SerializationHelpers.GetAttributeStr("Username", reader);
                this.Password = Utility.SerializationHelpers.GetAttributeStr("Password", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("Name", this.Name);
                // The ints are written as decimal text, so a Width of 640 becomes "640", which is
                // what GetAttributeInt receives on the next read.
                writer.WriteAttributeString("SourceType", this.SourceType.ToString());
                writer.WriteAttributeString("Width", this.Width.ToString());
                writer.WriteAttributeString("Height", this.Height.ToString());
                writer.WriteAttributeString("CompatibleOS", this.CompatibleOS.ToString());
                // Key is skipped here as well, so a new instance read from this XML keeps Key at
                // null.
                writer.WriteAttributeString("KeyCode", this.KeyCode);
                writer.WriteAttributeString("URL", this.URL);
                writer.WriteAttributeString("Username", this.Username);
                writer.WriteAttributeString("Password", this.Password);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
