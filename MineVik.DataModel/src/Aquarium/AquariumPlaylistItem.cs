/*
 * Holds one playlist entry: the PlaylistID and PresentationID it links, a description and its
 * position Index, all kept as XML attributes on one element. ReadXml takes the four attributes by
 * name and then moves the reader past the element, while WriteXml writes them onto the element the
 * caller has opened. Errors in either are caught and passed to ExceptionHandler.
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
    [DataContract(Name = "AquariumPlaylistItem")]
    public class AquariumPlaylistItem : IAquariumPlaylistItem, IXmlSerializable
    {
        [XmlAttribute(AttributeName = "PlaylistID")]
        [JsonProperty("PlaylistID")]
        public string PlaylistID { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        [JsonProperty("Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "PresentationID")]
        [JsonProperty("PresentationID")]
        public string PresentationID { get; set; }

        [XmlAttribute(AttributeName = "Index")]
        [JsonProperty("Index")]
        public int Index { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Index relies on GetAttributeInt for missing or bad values; the reader is moved past
        /// the element once the attributes are read.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                this.PlaylistID = Utility.SerializationHelpers.GetAttributeStr("PlaylistID", reader);
                this.Description = Utility.SerializationHelpers.GetAttributeStr("Description", reader);
                this.PresentationID = Utility.SerializationHelpers.GetAttributeStr("PresentationID", reader);
                // If a read throws before this line, Index keeps its previous value, which is 0
                // for a new instance.
                this.Index = Utility.SerializationHelpers.GetAttributeInt("Index", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            // This step sits outside the try, so it runs even when an attribute read failed.
            // MoveToElement returns from any attribute node to the element, and Skip then passes
            // over the whole element and its children. The caller is left on whatever follows.
            reader.MoveToElement();
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("PlaylistID", this.PlaylistID);
                writer.WriteAttributeString("Description", this.Description);
                writer.WriteAttributeString("PresentationID", this.PresentationID);
                // Index is written with the current culture and read back by GetAttributeInt, so
                // the two have to agree.
                writer.WriteAttributeString("Index", this.Index.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
