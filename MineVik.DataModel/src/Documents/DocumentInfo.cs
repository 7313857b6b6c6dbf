/*
 * Carries document and sharing fields: owner and shared entity IDs and type codes, file name and
 * date, web path and share date. It is stored in XML as one element of twelve attributes, written
 * by WriteXml and read back by ReadXml under the same names. FileSize is in neither list. FileSize
 * is the one property that raises PropertyChanged, and only when its value changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.DataModel.Core;


namespace MineVik.DataModel.Documents
{
    /// <summary>
    /// [DataContract] puts Json.NET into opt-in mode. Properties marked JsonProperty are
    /// serialized, and FileSize, which has no marker, is left out of JSON.
    /// </summary>
    [DataContract]
    public class DocumentInfo : Core.Documents.IDocumentInfo, IXmlSerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Lies outside the Properties region but is serialized like the others. It is the first
        /// attribute in both ReadXml and WriteXml.
        /// </summary>
        [XmlAttribute][Newtonsoft.Json.JsonProperty("DateShared")]
        public DateTime DateShared { get; set; }

        #region Properties

        /// <summary>
        /// Starts at 0 and is changed only through the FileSize setter in this class.
        /// </summary>
        private long filesize;
        public long FileSize
        {
            get
            {


                return this.filesize;

            }

            set
            {
                // Fires only on a real change. Setting 1024 over 0 raises one event; setting 1024
                // again raises nothing.
                if (this.filesize != value)
                {
                    this.filesize = value;
                    OnPropertyChanged("FileSize");
                }

            }
        }

        #endregion


        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("DocumentID")]
        public string DocumentID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("DocumentShareID")]
        public string DocumentShareID { get; set; }
        
        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("FileDate")]
        public DateTime FileDate { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("FileName")]
        public string FileName { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("OwnerEntityID")]
        public string OwnerEntityID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("OwnerEntityTypeCode")]
        public string OwnerEntityTypeCode { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("OwnerIndexName")]
        public string OwnerIndexName { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("OwnerName")]
        public string OwnerName { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("SharedEntityID")]
        public string SharedEntityID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("SharedEntityTypeCode")]
        public string SharedEntityTypeCode { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("WebPath")]
        public string WebPath { get; set; }
        // Hooking up INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the check skips the call.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Any failing read is passed to ExceptionHandler. Properties set before it keep their
            // new values, and reader.Read below is not reached.
            try
            {

                // The two dates are parsed by GetAttributeDate and must match the ToUTCTimeString
                // text written by WriteXml.
                DateShared = Utility.SerializationHelpers.GetAttributeDate("DateShared", reader);
                DocumentID = Utility.SerializationHelpers.GetAttributeStr("DocumentID", reader);
                DocumentShareID = Utility.SerializationHelpers.GetAttributeStr("DocumentShareID", reader);
                FileDate = Utility.SerializationHelpers.GetAttributeDate("FileDate", reader);
                FileName = Utility.SerializationHelpers.GetAttributeStr("FileName", reader);
                OwnerEntityID = Utility.SerializationHelpers.GetAttributeStr("OwnerEntityID", reader);
                OwnerEntityTypeCode = Utility.SerializationHelpers.GetAttributeStr("OwnerEntityTypeCode", reader);
                OwnerIndexName = Utility.SerializationHelpers.GetAttributeStr("OwnerIndexName", reader);
                OwnerName = Utility.SerializationHelpers.GetAttributeStr("OwnerName", reader);
                SharedEntityID = Utility.SerializationHelpers.GetAttributeStr("SharedEntityID", reader);
                SharedEntityTypeCode = Utility.SerializationHelpers.GetAttributeStr("SharedEntityTypeCode", reader);
                WebPath = Utility.SerializationHelpers.GetAttributeStr("WebPath", reader);

                // Read advances one node. For the empty element that WriteXml produces, this moves
                // past it.
                reader.Read();
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Writes attributes only, in the same order ReadXml reads them. When XmlSerializer calls
        /// this, it opens and closes the element itself.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                // DateShared and FileDate are turned into text by ToUTCTimeString; the other ten
                // values are written as they stand.
                writer.WriteAttributeString("DateShared", MineVik.Utility.DataHelpers.ToUTCTimeString(this.DateShared));
                writer.WriteAttributeString("DocumentID", this.DocumentID);
                writer.WriteAttributeString("DocumentShareID", this.DocumentShareID);
                writer.WriteAttributeString("FileDate", MineVik.Utility.DataHelpers.ToUTCTimeString(this.FileDate));
                writer.WriteAttributeString("FileName", this.FileName);
                writer.WriteAttributeString("OwnerEntityID", this.OwnerEntityID);
                writer.WriteAttributeString("OwnerEntityTypeCode", this.OwnerEntityTypeCode);
                writer.WriteAttributeString("OwnerIndexName", this.OwnerIndexName);
                writer.WriteAttributeString("OwnerName", this.OwnerName);
                writer.WriteAttributeString("SharedEntityID", this.SharedEntityID);
                writer.WriteAttributeString("SharedEntityTypeCode", this.SharedEntityTypeCode);
                writer.WriteAttributeString("WebPath", this.WebPath);
            }
            catch (Exception ex)
            {
                MineVik.Utility.ExceptionHandler.HandleException(ex, true);
            }

        }

        #endregion
    }

}
