/*
 * Describes one image file, with its name, existence flag, size, dates, crop flag and patient,
 * timepoint and type codes, together with the analyses available for it. XML is read and written
 * by hand: attributes carry the scalar values and an AvailableAnalyses element carries one
 * serialized element per analysis. For JSON, a converter reduces the analyses to a list of their
 * Name strings and rebuilds AvailableAnalysis objects holding only that name, so any other
 * analysis data is lost in a JSON round trip. ReadXml must read all attributes before it consumes
 * the element, and WriteXml writes things in the order that ReadXml reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class ImageInfo2 : IImageInfo2, IImageInfo, IXmlSerializable
    {
        #region Private data members

        private string _FileName = String.Empty;
        private bool _FileExists = false;
        private long _FileSize = 0L;
        private bool _CroppedImage = false;
        /// <summary>
        /// Stays null until it is assigned or ReadXml runs, because no constructor creates it;
        /// WriteXml and the JSON converter both treat null as an empty list.
        /// </summary>
        private List<IAvailableAnalysis> _Analyses;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Only the object constructor runs, so the string, flag and size fields keep their
        /// declared defaults and Analyses stays null.
        /// </summary>
        public ImageInfo2()
            : base()
        { }
        #endregion

        #region Public properties

        /// <summary>
        /// In JSON this property appears under the key AvailableAnalyses as an array of names,
        /// produced and parsed by the converter below.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("AvailableAnalyses")]
        [JsonConverter(typeof(AvailableAnalysisListToIAvailableAnalysisListConverter))]
        public List<IAvailableAnalysis> Analyses
        {
            get { return this._Analyses; }
            set { this._Analyses = value; }
        }
        [XmlAttribute]
        [JsonProperty("FileName")]
        public string FileName
        {
            get { return this._FileName; }
            set { this._FileName = value; }
        }
        [XmlAttribute]
        [JsonProperty("FileExists")]
        public bool FileExists
        {
            get { return this._FileExists; }
            set { this._FileExists = value; }
        }
        [XmlAttribute]
        [JsonProperty("FileSize")]
        public long FileSize
        {
            get { return this._FileSize; }
            set { this._FileSize = value; }
        }
        [XmlAttribute]
        [JsonProperty("DateLastModified")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateLastModified { get; set; }
        [XmlAttribute]
        [JsonProperty("DateCreated")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateCreated { get; set; }
        [XmlAttribute]
        [JsonProperty("CroppedImage")]
        public bool CroppedImage
        {
            get { return this._CroppedImage; }
            set { this._CroppedImage = value; }
        }
        [XmlAttribute]
        [JsonProperty("PatientOtherID")]
        public string PatientOtherID { get; set; }
        [XmlAttribute]
        [JsonProperty("TimepointCode")]
        public short TimepointCode { get; set; }
        [XmlAttribute]
        [JsonProperty("ImageType")]
        public int ImageType { get; set; }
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
                // Every attribute is read before XNode.ReadFrom, which consumes the element and
                // moves the reader past it.
                this.FileName = SerializationHelpers.GetAttributeStr("FileName", reader);
                this.FileExists = SerializationHelpers.GetAttributeBool("FileExists", reader);
                this.FileSize = SerializationHelpers.GetAttributeInt64("FileSize", reader);
                this.CroppedImage = SerializationHelpers.GetAttributeBool("CroppedImage", reader);
                this.DateLastModified = SerializationHelpers.GetAttributeDate("DateLastModified", reader);
                this.DateCreated = SerializationHelpers.GetAttributeDate("DateCreated", reader);
                this.PatientOtherID = SerializationHelpers.GetAttributeStr("PatientOtherID", reader);
                this.TimepointCode = SerializationHelpers.GetAttributeInt16("TimepointCode", reader);
                this.ImageType = SerializationHelpers.GetAttributeInt("ImageType", reader);

                element = XNode.ReadFrom(reader) as XElement;
                // When there is no AvailableAnalyses child, Element returns null and the
                // Descendants call throws, sending control to the catch block with Analyses left
                // unchanged.
                var innerData = element.Element("AvailableAnalyses").Descendants(XName.Get("AvailableAnalysis")).ToList();
                // ToList never returns null, so the first test is always true and the second is
                // never evaluated; Analyses is therefore always replaced, and becomes an empty
                // list when the wrapper holds no AvailableAnalysis elements.
                if (innerData != null || innerData.Count != 0)
                {
                    this.Analyses = new List<IAvailableAnalysis>();
                    foreach (var item in innerData)
                    {
                        // Each element is read as the concrete AvailableAnalysis class, whatever
                        // type originally wrote it.
                        var aa = SerializationHelpers.DeserializeObjectFromXElement<AvailableAnalysis>(item);
                        this.Analyses.Add(aa);
                    }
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
                writer.WriteAttributeString("FileName", this.FileName);
                // bool.ToString yields "True" or "False", which is the text GetAttributeBool
                // receives when this output is read back.
                writer.WriteAttributeString("FileExists", this.FileExists.ToString());
                writer.WriteAttributeString("FileSize", this.FileSize.ToString());
                writer.WriteAttributeString("CroppedImage", this.CroppedImage.ToString());
                writer.WriteAttributeString("DateLastModified", DataHelpers.ToUTCTimeString(this.DateLastModified));
                writer.WriteAttributeString("DateCreated", DataHelpers.ToUTCTimeString(this.DateCreated));
                writer.WriteAttributeString("PatientOtherID", this.PatientOtherID);
                writer.WriteAttributeString("TimepointCode", this.TimepointCode.ToString());
                writer.WriteAttributeString("ImageType", this.ImageType.ToString());

                // The wrapper is written even when there are no analyses, because ReadXml expects
                // to find the AvailableAnalyses element.
                writer.WriteStartElement("AvailableAnalyses");

                if (this.Analyses != null && this.Analyses.Count > 0)
                {
                    foreach (IAvailableAnalysis analysis in this.Analyses)
                    {
                        // The serializer is built from each item's runtime type because
                        // XmlSerializer cannot serialize an interface type; ReadXml only collects
                        // elements named AvailableAnalysis, so an item whose serialized element
                        // has a different name is not read back.
                        XmlSerializer aaSerializer = new XmlSerializer(analysis.GetType());
                        aaSerializer.Serialize(writer, analysis, ns);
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
    /// Converts the analyses list to a JSON array of name strings and back again, so only Name is
    /// carried through JSON.
    /// </summary>
    public class AvailableAnalysisListToIAvailableAnalysisListConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<IAvailableAnalysis>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var al = new List<IAvailableAnalysis>();
            // The JSON value is read as a list of strings; a JSON null or an empty array gives an
            // empty list, never null.
            var innerData = serializer.Deserialize<List<string>>(reader);
            if (innerData == null || innerData.Count == 0)
            {
                return al;
            }

            foreach (var item in innerData)
            {
                // Each name becomes a new AvailableAnalysis holding only that name; for example,
                // ["A","B"] becomes two objects named A and B.
                al.Add(new AvailableAnalysis() { Name = item });
            }

            return al;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<IAvailableAnalysis> al = (List<IAvailableAnalysis>)value;

            var NamesList = new List<string>();

            // A null list is written as an empty array, so it reads back as an empty list rather
            // than null.
            if (value == null)
            {
                serializer.Serialize(writer, NamesList);
                return;
            }

            foreach (var item in al)
            {
                // Names are copied as they are, so a null Name is written as a JSON null inside
                // the array.
                NamesList.Add(item.Name);
            }

            serializer.Serialize(writer, NamesList);
        }
    }
}
