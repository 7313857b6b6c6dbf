/*
 * Links a presentation ID to a library ID and maps the pair to and from XML attributes. ReadXml
 * fills the fields only when MoveToContent lands on an element named AquariumLibraryPresentation,
 * then steps past its start tag. WriteXml always writes both attributes, and errors in either
 * method go to ExceptionHandler.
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
    [DataContract(Name = "AquariumLibraryPresentation")]
    public class AquariumLibraryPresentation : IAquariumLibraryPresentation, IXmlSerializable
    {
        /// <summary>
        /// Initialised to an empty string, but a read from an element that lacks the PresentationID
        /// attribute stores null here.
        /// </summary>
        private string _PresentationID = string.Empty;
        [XmlAttribute(AttributeName = "PresentationID")]
        [JsonProperty("PresentationID")]
        public string PresentationID { get { return this._PresentationID; } set { this._PresentationID = value; } }


        private string _LibraryID = string.Empty;
        [XmlAttribute(AttributeName = "LibraryID")]
        [JsonProperty("LibraryID")]
        public string LibraryID { get { return this._LibraryID; } set { this._LibraryID = value; } }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // MoveToContent skips whitespace and comments first. Any other element name leaves
                // both fields untouched.
                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "AquariumLibraryPresentation")
                {
                    this._PresentationID = reader.GetAttribute("PresentationID");
                    this._LibraryID = reader.GetAttribute("LibraryID");
                    
                    // Advances past the start tag, so <AquariumLibraryPresentation
                    // PresentationID="P2" LibraryID="L1"/> leaves the reader at the node after it.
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
                writer.WriteAttributeString("PresentationID", this._PresentationID);
                writer.WriteAttributeString("LibraryID", this._LibraryID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
