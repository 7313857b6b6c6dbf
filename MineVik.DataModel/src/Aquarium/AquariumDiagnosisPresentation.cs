/*
 * Pairs one diagnosis ID with one presentation ID and maps the pair to and from two XML attributes
 * on the current element. The read and write methods use the same attribute names in the same
 * order, and exceptions in either go to ExceptionHandler.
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
    [DataContract(Name = "AquariumDiagnosisPresentation")]
    public class AquariumDiagnosisPresentation : IAquariumDiagnosisPresentation, IXmlSerializable
    {
        [XmlAttribute(AttributeName = "DiagnosisID")]
        [JsonProperty("DiagnosisID")]
        public string DiagnosisID { get; set; }

        [XmlAttribute(AttributeName = "PresentationID")]
        [JsonProperty("PresentationID")]
        public string PresentationID { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // If the second read throws, DiagnosisID keeps its new value and PresentationID
                // keeps its old one, because the assignments run in sequence.
                this.DiagnosisID = Utility.SerializationHelpers.GetAttributeStr("DiagnosisID", reader);
                this.PresentationID = Utility.SerializationHelpers.GetAttributeStr("PresentationID", reader);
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
                // Only these two attributes are written, so the element carries no child content
                // for ReadXml to handle.
                writer.WriteAttributeString("DiagnosisID", this.DiagnosisID);
                writer.WriteAttributeString("PresentationID", this.PresentationID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
