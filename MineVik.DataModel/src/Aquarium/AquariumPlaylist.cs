/*
 * Holds a playlist's ID, name, description and default flag, and round-trips them as XML
 * attributes on one element through IXmlSerializable, with Json.NET and data-contract names
 * declared alongside. WriteXml puts the four attributes on the element the caller has opened, and
 * ReadXml reads the same four back by name. Read and write failures are caught and handed to
 * ExceptionHandler rather than escaping the try block.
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
    [DataContract(Name = "AquariumPlaylist")]
    public class AquariumPlaylist : IAquariumPlaylist, IXmlSerializable
    {
        [XmlAttribute(AttributeName = "ID")]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        [JsonProperty("Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        [JsonProperty("Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "IsDefault")]
        [JsonProperty("IsDefault")]
        public bool IsDefault { get; set; }

        public override string ToString()
        {
            // Only Name is shown, and a null Name formats as an empty string.
            return string.Format("{0}", this.Name);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // Fields are assigned in order, so if a later read throws, the earlier ones keep
                // their new values and the rest keep their old ones.
                this.ID = Utility.SerializationHelpers.GetAttributeStr("ID", reader);
                this.Name = Utility.SerializationHelpers.GetAttributeStr("Name", reader);
                this.Description = Utility.SerializationHelpers.GetAttributeStr("Description", reader);
                // Only the exact lowercase text "true" gives true, so "True" reads as false;
                // WriteXml lowercases to match.
                this.IsDefault = Utility.SerializationHelpers.GetAttributeStr("IsDefault", reader).Equals("true");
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
                // Attributes go onto the element the caller has already started; no element is
                // opened or closed here.
                writer.WriteAttributeString("ID", this.ID);
                writer.WriteAttributeString("Name", this.Name);
                writer.WriteAttributeString("Description", this.Description);
                // Lowercased so ReadXml's exact "true" comparison matches.
                writer.WriteAttributeString("IsDefault", this.IsDefault.ToString().ToLower());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }  
    }
}
