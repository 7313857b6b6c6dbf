/*
 * Stores a library's ID and name and maps them to and from two XML attributes. ReadXml acts only
 * when the reader, after skipping to content, is on an element named AquariumLibrary; WriteXml
 * writes both attributes unconditionally. Failures go to ExceptionHandler.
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
    [DataContract(Name = "AquariumLibrary")]
    public class AquariumLibrary : IAquariumLibrary, IXmlSerializable
    {
        /// <summary>
        /// Starts as an empty string, but ReadXml sets it to null when the attribute is absent,
        /// because XmlReader.GetAttribute returns null in that case.
        /// </summary>
        private string _ID = string.Empty;
        [XmlAttribute(AttributeName = "ID")]
        [JsonProperty("ID")]
        public string ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }


        private string _Name = string.Empty;
        [XmlAttribute(AttributeName = "Name")]
        [JsonProperty("Name")]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // Any other node or element name leaves both fields and the reader's position
                // unchanged.
                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "AquariumLibrary")
                {
                    this._ID = reader.GetAttribute("ID");
                    this._Name = reader.GetAttribute("Name");

                    // Moves past the start tag. For example, after <AquariumLibrary ID="L1"
                    // Name="Reef"/> the fields hold L1 and Reef, and the caller continues from the
                    // next node.
                    reader.Read();
                }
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
                writer.WriteAttributeString("ID", this._ID);
                writer.WriteAttributeString("Name", this._Name);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }




}
