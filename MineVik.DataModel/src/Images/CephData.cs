/*
 * Holds the measurement results for one image, namely identity codes, image size, analysis name, a
 * list of CephMeasurement entries and SVG markup, and converts them to and from XML by hand. JSON
 * names come from the JsonProperty attributes. ReadXml first takes the scalar values from the
 * current element's attributes. It then consumes the whole element, rebuilding Measurements from
 * CephMeasurement elements under a Measurements child and keeping the svg child as a markup
 * string. WriteXml emits the same attributes, a Measurements wrapper and then the raw SVG, so its
 * output has the shape ReadXml reads back. Exceptions in either method are passed to
 * ExceptionHandler.HandleException.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Collections.Generic;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Images
{
    /// <summary>
    /// A class to hold the measurements for a Ceph image.
    /// </summary>
    [DataContract]
    public class CephData : IXmlSerializable
    {
        #region Constructor
        public CephData()
        {
            // Measurements starts as an empty list so that ReadXml can call Clear and WriteXml can
            // iterate without a null check; assigning null later would make both fail.
            this.Measurements = new List<CephMeasurement>();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Because the class implements IXmlSerializable, XmlSerializer calls ReadXml and WriteXml
        /// for it, so these XmlAttribute markers do not shape the XML; Measurements and SvgData are
        /// written as child content.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("PatientOtherID")]
        public string PatientOtherID { get; set; }
        [XmlAttribute]
        [JsonProperty("TimepointCode")]
        public short TimepointCode { get; set; }
        [XmlAttribute]
        [JsonProperty("ImageType")]
        public int ImageType { get; set; }
        [XmlAttribute]
        [JsonProperty("ImageHeight")]
        public int ImageHeight { get; set; }
        [XmlAttribute]
        [JsonProperty("ImageWidth")]
        public int ImageWidth { get; set; }
        [XmlAttribute]
        [JsonProperty("AnalysisName")]
        public string AnalysisName { get; set; }
        [XmlAttribute]
        [JsonProperty("Measurements")]
        public List<CephMeasurement> Measurements { get; set; }
        [XmlAttribute]
        [JsonProperty("Svg")]
        public string SvgData { get; set; }

        #endregion

        #region IXmlSerializable methods

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XElement element;

            try
            {
                // Attributes must be read before XNode.ReadFrom below, because that call consumes
                // the element and moves the reader past it.
                this.PatientOtherID = SerializationHelpers.GetAttributeStr("PatientOtherID", reader);
                this.TimepointCode = SerializationHelpers.GetAttributeInt16("TimepointCode", reader);
                this.ImageType = SerializationHelpers.GetAttributeInt("ImageType", reader);
                this.ImageHeight = SerializationHelpers.GetAttributeInt("ImageHeight", reader);
                this.ImageWidth = SerializationHelpers.GetAttributeInt("ImageWidth", reader);
                this.AnalysisName = SerializationHelpers.GetAttributeStr("AnalysisName", reader);

                // ReadFrom loads the current element with all its children into an XElement and
                // leaves the reader after its end tag, so the enclosing reader continues at the
                // next node.
                element = XNode.ReadFrom(reader) as XElement;
                // Clearing first makes a read into an existing instance replace its measurements
                // instead of appending to them.
                this.Measurements.Clear();

                if (element.Element("Measurements") != null)
                {
                    // Descendants matches CephMeasurement elements at any depth under
                    // Measurements; each one is turned back into a string and parsed on its own by
                    // the helper.
                    foreach (var ms in element.Element("Measurements").Descendants("CephMeasurement"))
                    {
                        this.Measurements.Add(SerializationHelpers.DeserializeObjectFromXmlString<CephMeasurement>(ms.ToString()));

                    }
                }

                // XName.Get("svg") has no namespace, so only an svg child without a namespace
                // matches; when there is none, ToString on the null result throws and control goes
                // to the catch block after Measurements has already been filled.
                var svgElement = element.Element(XName.Get("svg"));
                this.SvgData = svgElement.ToString();
            }
            catch (Exception ex)
            {
                // Properties set before the failing step keep their new values; nothing is rolled
                // back here.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Measurements are written as CephMeasurement elements inside a Measurements element,
        /// matching what ReadXml expects.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                writer.WriteAttributeString("PatientOtherID", this.PatientOtherID);
                writer.WriteAttributeString("TimepointCode", this.TimepointCode.ToString());
                writer.WriteAttributeString("ImageType", this.ImageType.ToString());
                writer.WriteAttributeString("ImageHeight", this.ImageHeight.ToString());
                writer.WriteAttributeString("ImageWidth", this.ImageWidth.ToString());
                writer.WriteAttributeString("AnalysisName", this.AnalysisName);

                // The wrapper is written even for an empty list, giving an empty Measurements
                // element that ReadXml reads as zero entries.
                writer.WriteStartElement("Measurements");
                // A single serializer serves every item, since the list's element type is the
                // concrete CephMeasurement class.
                XmlSerializer cephMeasSerializer = new XmlSerializer(typeof(CephMeasurement));
                foreach (var ms in this.Measurements)
                {
                    cephMeasSerializer.Serialize(writer, ms, ns);
                }
                writer.WriteEndElement();

                // SvgData holds the svg element's markup as ReadXml takes it, so it is written as
                // it is.
                if (this.SvgData != null && this.SvgData.Length > 0)
                    writer.WriteRaw(this.SvgData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        #endregion
    }
}
