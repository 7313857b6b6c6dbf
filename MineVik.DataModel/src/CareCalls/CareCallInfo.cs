/*
 * Holds care call fields together with the phone contact's name, type, relation and number, and
 * the assigned employee's name. The record is stored in XML as attributes of one element. ReadXml
 * and WriteXml handle the same nineteen attributes, in the same order. ThumbImage, EntityID and
 * EntityType are not in the XML. These three serve IProfileThumbnail, with EntityID reading and
 * writing RecID. ThumbImage is the only property that raises PropertyChanged.
 */
using System;
using MineVik.DataModel.Core.CareCalls;
using MineVik.Utility;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using MineVik.DataModel.Core;
using System.Xml.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MineVik.DataModel.CareCalls
{

    /// <summary>
    /// [DataContract] makes Json.NET use opt-in member selection. Only properties with JsonProperty
    /// reach JSON, so the thumbnail bytes, EntityID and EntityType are left out.
    /// </summary>
    [DataContract]
     public class CareCallInfo : ICareCallInfo, IProfileThumbnail, IXmlSerializable, INotifyPropertyChanged 
    {
        #region Public Properties

        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("IndexName")]
        public string IndexName { get; set; }

        [XmlAttribute]
        [JsonProperty("PhonePersonName")]
        public string PhonePersonName { get; set; }

        [XmlAttribute]
        [JsonProperty("PhonePersonType")]
        public string PhonePersonType { get; set; }

        [XmlAttribute]
        [JsonProperty("PhonePersonRelation")]
        public string PhonePersonRelation { get; set; }

        [XmlAttribute]
        [JsonProperty("PhoneNumberType")]
        public string PhoneNumberType { get; set; }

        [XmlAttribute]
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        [XmlAttribute]
        [JsonProperty("CareCallDate")]
        public DateTime CareCallDate { get; set; }

        [XmlAttribute]
        [JsonProperty("CareCallTypeID")]
        public string CareCallTypeID { get; set; }

        [XmlAttribute]
        [JsonProperty("RecID")]
        public string RecID { get; set; }

        /// <summary>
        /// This class carries RecType where CareCall carries RecTypeID, and its XML attribute is
        /// named RecType to match.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("RecType")]
        public string RecType { get; set; }

        [XmlAttribute]
        [JsonProperty("CareCallStatus")]
        public eCareCallStatus CareCallStatus { get; set; }

        [XmlAttribute]
        [JsonProperty("DateCareCallStatusChanged")]
        public DateTime DateCareCallStatusChanged { get; set; }

        [XmlAttribute]
        [JsonProperty("EnteredByEmpID")]
        public string EnteredByEmpID { get; set; }

        [XmlAttribute]
        [JsonProperty("DateUpdated")]
        public DateTime DateUpdated { get; set; }

        [XmlAttribute]
        [JsonProperty("UpdatedByEmpID")]
        public string UpdatedByEmpID { get; set; }

        [XmlAttribute]
        [JsonProperty("Notes")]
        public string Notes { get; set; }

        [XmlAttribute]
        [JsonProperty("AssignedEmployeeName")]
        public string AssignedEmployeeName { get; set; }

        /// <summary>
        /// Stored in XML as bool.ToString text, "True" or "False".
        /// </summary>
        [XmlAttribute]
        [JsonProperty("PhoneUseForSMS")]
        public bool PhoneUseForSMS { get; set; }


        #endregion


        #region IProfileThumbnail

        // Backing field
        private byte[] thumbimage;


        public byte[] ThumbImage
        {
            get
            {


                return this.thumbimage;

            }

            set
            {
                // The != compares array references, not contents. Assigning the same array again
                // raises nothing, while a new array holding identical bytes still raises
                // PropertyChanged.
                if (this.thumbimage != value)
                {
                    this.thumbimage = value;
                    OnPropertyChanged("ThumbImage");
                }

            }
        }

        /// <summary>
        /// Reading or setting EntityID is reading or setting RecID. Setting EntityID to "R1" makes
        /// RecID "R1", and the XML RecID attribute then carries "R1". No change notification is
        /// raised.
        /// </summary>
        public string EntityID
        {
            get
            {
                return RecID;
            }
            set
            {
                RecID = value;
            }
        }

        /// <summary>
        /// The getter returns Facility whatever RecType holds. The setter body is empty, so an
        /// assigned value is discarded.
        /// </summary>
        public enumEntityType EntityType
        {
            get
            {
                return enumEntityType.Facility;
            }
            set
            {

            }
        }


        #endregion

        #region INotifyPropertyChanged
        // Hooking up INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, and this check keeps the method from
            // invoking a null delegate.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        #region IXMLSerializable

        /// <summary>
        /// Null is the usual return for IXmlSerializable; the shape comes only from ReadXml and
        /// WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            // A failing attribute read goes to ExceptionHandler. Fields read before it keep their
            // new values, and reader.Read below is skipped.
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                IndexName = SerializationHelpers.GetAttributeStr("IndexName", reader);
                PhonePersonName = SerializationHelpers.GetAttributeStr("PhonePersonName", reader);
                PhonePersonType = SerializationHelpers.GetAttributeStr("PhonePersonType", reader);
                PhonePersonRelation = SerializationHelpers.GetAttributeStr("PhonePersonRelation", reader);
                PhoneNumberType = SerializationHelpers.GetAttributeStr("PhoneNumberType", reader);
                PhoneNumber = SerializationHelpers.GetAttributeStr("PhoneNumber", reader);
                CareCallDate = SerializationHelpers.GetAttributeDate("CareCallDate", reader);
                CareCallTypeID = SerializationHelpers.GetAttributeStr("CareCallTypeID", reader);
                RecID = SerializationHelpers.GetAttributeStr("RecID", reader);
                RecType = SerializationHelpers.GetAttributeStr("RecType", reader);
                CareCallStatus = SerializationHelpers.GetAttributeEnum<eCareCallStatus>("CareCallStatus", reader);
                DateCareCallStatusChanged = SerializationHelpers.GetAttributeDate("DateCareCallStatusChanged", reader);
                EnteredByEmpID = SerializationHelpers.GetAttributeStr("EnteredByEmpID", reader);
                DateUpdated = SerializationHelpers.GetAttributeDate("DateUpdated", reader);
                UpdatedByEmpID = SerializationHelpers.GetAttributeStr("UpdatedByEmpID", reader);
                Notes = SerializationHelpers.GetAttributeStr("Notes", reader);
                AssignedEmployeeName = SerializationHelpers.GetAttributeStr("AssignedEmployeeName", reader);
                PhoneUseForSMS = SerializationHelpers.GetAttributeBool("PhoneUseForSMS", reader);

                // Read advances a single node. For an element with no content, as WriteXml
                // produces, this moves the reader past the element.
                reader.Read();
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
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("IndexName", IndexName);
                writer.WriteAttributeString("PhonePersonName", PhonePersonName);
                writer.WriteAttributeString("PhonePersonType", PhonePersonType);
                writer.WriteAttributeString("PhonePersonRelation", PhonePersonRelation);
                writer.WriteAttributeString("PhoneNumberType", PhoneNumberType);
                writer.WriteAttributeString("PhoneNumber", PhoneNumber);
                // Dates become text through ToUTCTimeString and come back through GetAttributeDate
                // in ReadXml, so both helpers must agree on the format.
                writer.WriteAttributeString("CareCallDate", MineVik.Utility.DataHelpers.ToUTCTimeString(CareCallDate));
                writer.WriteAttributeString("CareCallTypeID", CareCallTypeID);
                writer.WriteAttributeString("RecID", RecID);
                writer.WriteAttributeString("RecType", RecType);
                // Enum ToString writes the member name of a defined status, which GetAttributeEnum
                // parses back. Renaming an eCareCallStatus member changes what is stored.
                writer.WriteAttributeString("CareCallStatus", CareCallStatus.ToString());
                writer.WriteAttributeString("DateCareCallStatusChanged", MineVik.Utility.DataHelpers.ToUTCTimeString(DateCareCallStatusChanged));
                writer.WriteAttributeString("EnteredByEmpID", EnteredByEmpID);
                writer.WriteAttributeString("DateUpdated", MineVik.Utility.DataHelpers.ToUTCTimeString(DateUpdated));
                writer.WriteAttributeString("UpdatedByEmpID", UpdatedByEmpID);
                writer.WriteAttributeString("Notes", Notes);
                writer.WriteAttributeString("AssignedEmployeeName", AssignedEmployeeName);
                writer.WriteAttributeString("PhoneUseForSMS", PhoneUseForSMS.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }



        #endregion
    }
}
