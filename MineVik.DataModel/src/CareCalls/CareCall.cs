/*
 * Holds one care call record and moves it to and from XML as a single element whose values are all
 * attributes. WriteXml writes sixteen attributes, one per property, and ReadXml reads the same
 * sixteen names back. Adding or renaming a property therefore means changing both lists together.
 * Dates pass through DataHelpers.ToUTCTimeString on the way out and
 * SerializationHelpers.GetAttributeDate on the way in. The status enum and the three flags are
 * written as text with ToString.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.DataModel.Core.CareCalls;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.CareCalls
{
    /// <summary>
    /// With [DataContract] on the class, Json.NET selects members by opt-in, so each property's
    /// JsonProperty marker is what puts it in JSON output under that name.
    /// </summary>
    [DataContract]
    public class CareCall : ICareCall, IXmlSerializable
    {
        #region Public Properties
        [XmlAttribute] [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute] [JsonProperty("CareCallDate")]
        public DateTime CareCallDate { get; set; }

        [XmlAttribute] [JsonProperty("CareCallTypeID")]
        public string CareCallTypeID { get; set; }

        [XmlAttribute] [JsonProperty("RecID")]
        public string RecID { get; set; }

        [XmlAttribute] [JsonProperty("RecTypeID")]
        public string RecTypeID { get; set; }

        [XmlAttribute] [JsonProperty("CareCallStatus")]
        public eCareCallStatus CareCallStatus { get; set; }

        [XmlAttribute] [JsonProperty("DateCareCallStatusChanged")]
        public DateTime DateCareCallStatusChanged { get; set; }

        [XmlAttribute] [JsonProperty("EnteredByEmpID")]
        public string EnteredByEmpID { get; set; }

        [XmlAttribute] [JsonProperty("DateUpdated")]
        public DateTime DateUpdated { get; set; }

        [XmlAttribute] [JsonProperty("UpdatedByEmpID")]
        public string UpdatedByEmpID { get; set; }

        [XmlAttribute] [JsonProperty("Notes")]
        public string Notes { get; set; }

        [XmlAttribute] [JsonProperty("AssignedEmpID")]
        public string AssignedEmpID { get; set; }

        [XmlAttribute] [JsonProperty("PhoneNumberID")]
        public string PhoneNumberID { get; set; }

        [XmlAttribute][JsonProperty("Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute] [JsonProperty("Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute] [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; } 

        #endregion

        #region IXMLSerializable

        /// <summary>
        /// Null is the usual return for IXmlSerializable; the element's shape comes only from
        /// ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Only attributes are read. As in DocumentInfo and CareCallInfo, the reader is then moved
        /// past the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Any exception from an attribute read is handed to ExceptionHandler. Properties
            // assigned before the failing read keep their new values, and the MoveToElement and
            // Skip calls below are not reached.
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                CareCallDate = SerializationHelpers.GetAttributeDate("CareCallDate", reader);
                CareCallTypeID = SerializationHelpers.GetAttributeStr("CareCallTypeID", reader);
                RecID = SerializationHelpers.GetAttributeStr("RecID", reader);
                RecTypeID = SerializationHelpers.GetAttributeStr("RecTypeID", reader);
                CareCallStatus = SerializationHelpers.GetAttributeEnum<eCareCallStatus>("CareCallStatus", reader);
                DateCareCallStatusChanged = SerializationHelpers.GetAttributeDate("DateCareCallStatusChanged", reader);
                EnteredByEmpID = SerializationHelpers.GetAttributeStr("EnteredByEmpID", reader);
                DateUpdated = SerializationHelpers.GetAttributeDate("DateUpdated", reader);
                UpdatedByEmpID = SerializationHelpers.GetAttributeStr("UpdatedByEmpID", reader);
                Notes = SerializationHelpers.GetAttributeStr("Notes", reader);
                AssignedEmpID = SerializationHelpers.GetAttributeStr("AssignedEmpID", reader);
                PhoneNumberID = SerializationHelpers.GetAttributeStr("PhoneNumberID", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                // The attribute getters may leave the reader on an attribute node. MoveToElement
                // returns it to the owning element, so Skip can consume that whole element,
                // including any children, and stop on the following node.
                reader.MoveToElement();
                reader.Skip();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Writes attributes only. When XmlSerializer calls this method it has already opened the
        /// element and closes it afterwards, so the element ends up with no content.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("ID", ID);
                // Each date is turned into text by ToUTCTimeString. ReadXml parses it back with
                // GetAttributeDate, so the two helpers must agree on the format.
                writer.WriteAttributeString("CareCallDate", MineVik.Utility.DataHelpers.ToUTCTimeString(CareCallDate));
                writer.WriteAttributeString("CareCallTypeID", CareCallTypeID);
                writer.WriteAttributeString("RecID", RecID);
                writer.WriteAttributeString("RecTypeID", RecTypeID);
                writer.WriteAttributeString("CareCallStatus", CareCallStatus.ToString());
                writer.WriteAttributeString("DateCareCallStatusChanged", MineVik.Utility.DataHelpers.ToUTCTimeString(DateCareCallStatusChanged));
                writer.WriteAttributeString("EnteredByEmpID", EnteredByEmpID);
                writer.WriteAttributeString("DateUpdated", MineVik.Utility.DataHelpers.ToUTCTimeString(DateUpdated));
                writer.WriteAttributeString("UpdatedByEmpID", UpdatedByEmpID);
                writer.WriteAttributeString("Notes", Notes);
                writer.WriteAttributeString("AssignedEmpID", AssignedEmpID);
                writer.WriteAttributeString("PhoneNumberID", PhoneNumberID);
                // Deleted, Dirty and ExistsInDatabase are stored as bool.ToString text, "True" or
                // "False".
                writer.WriteAttributeString("Deleted", Deleted.ToString());
                writer.WriteAttributeString("Dirty", Dirty.ToString());
                writer.WriteAttributeString("ExistsInDatabase", ExistsInDatabase.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        #endregion
    }
}
