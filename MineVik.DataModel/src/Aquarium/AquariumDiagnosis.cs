/*
 * Holds a diagnosis with an ID, a name and two lists of string IDs, and maps it to and from XML by
 * hand. WriteXml puts ID and Name on the current element as attributes and writes each list as a
 * wrapper element with one <string> child per entry. ReadXml reads the two attributes, then
 * consumes the whole element with LINQ to XML and refills the lists from those children. Errors in
 * either direction go to ExceptionHandler instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineVik.Utility;
using System.Runtime.Serialization;
using System.Xml.Linq;
using MineVik.DataModel.Core.Aquarium;
using Newtonsoft.Json;
namespace MineVik.DataModel.Aquarium
{
    [DataContract(Name = "AquariumDiagnosis")]
    public class AquariumDiagnosis : IAquariumDiagnosis, IXmlSerializable
    {
        [XmlAttribute(AttributeName = "ID")]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list so ReadXml can append to it on a fresh instance; the setter
        /// replaces the whole list.
        /// </summary>
        private List<string> _PresentationIDs = new List<string>();
        [XmlElement(ElementName = "PresentationIDs")]
        [JsonProperty("PresentationIDs")]
        public List<string> PresentationIDs { get { return this._PresentationIDs; } set { this._PresentationIDs = value; } }

        private List<string> _TreatmentIDs = new List<string>();
        [XmlElement(ElementName = "TreatmentIDs")]
        [JsonProperty("TreatmentIDs")]
        public List<string> TreatmentIDs { get { return this._TreatmentIDs; } set { this._TreatmentIDs = value; } }

        public override string ToString()
        {
            return this.Name;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // The attributes are read before XNode.ReadFrom because ReadFrom consumes the
                // current element and moves the reader past it.
                this.ID = Utility.SerializationHelpers.GetAttributeStr("ID", reader);
                this.Name = Utility.SerializationHelpers.GetAttributeStr("Name", reader);

                XElement el1 = XNode.ReadFrom(reader) as XElement;

                IEnumerable<XElement> PresentationIDsList1 = null;
                IEnumerable<XElement> TreatmentIDsList1 = null;
                // Descendants matches <string> elements at any depth under the wrapper. A missing
                // wrapper leaves the variable null, so the loop below is skipped and the list
                // keeps what it already holds.
                if (el1.Element("PresentationIDs") != null) { PresentationIDsList1 = el1.Element("PresentationIDs").Descendants("string"); }
                if (el1.Element("TreatmentIDs") != null) { TreatmentIDsList1 = el1.Element("TreatmentIDs").Descendants("string"); }
                



                if (PresentationIDsList1 != null)
                {
                    foreach (XElement PresentationIDElement1 in PresentationIDsList1)
                    {
                        string pid = PresentationIDElement1.Value;
                        // Entries are appended, not replaced: reading into an instance that
                        // already holds IDs keeps the old ones, and duplicates stay in document
                        // order.
                        this.PresentationIDs.Add(pid);
                    }
                }

                if (TreatmentIDsList1 != null)
                {
                    foreach (XElement TreatmentIDElement1 in TreatmentIDsList1)
                    {
                        string tid = TreatmentIDElement1.Value;
                        this.TreatmentIDs.Add(tid);
                    }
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
                // Attributes have to be written before the first child element starts, so ID and
                // Name come first.
                writer.WriteAttributeString("ID", this.ID);
                writer.WriteAttributeString("Name", this.Name);

                // The wrapper is written even for an empty list, so zero IDs gives an empty
                // PresentationIDs element, which ReadXml turns back into no entries.
                writer.WriteStartElement("PresentationIDs");
                foreach (string PresentationId2 in this._PresentationIDs)
                {
                    writer.WriteElementString("string", PresentationId2);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("TreatmentIDs");
                foreach (string TreatmentId2 in this._TreatmentIDs)
                {
                    writer.WriteElementString("string", TreatmentId2);
                }
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
