/*
 * Defines the shapes in which history and contact records are read and written: History, Contact
 * and EntityHistory carry Json.NET keys and XmlSerializer attributes, while HistoryItem and
 * ContactItem are plain in-memory forms with no serialization markup. ContactItem adds change
 * notification: setting EntityType, ThumbImage or ThumbImageInfo raises PropertyChanged for
 * "ThumbImageInfo", and the first two also copy their new value into the held ThumbImageInfo so
 * the thumbnail data stays in step. Nothing here copies values between these classes. Code that
 * does must convert between the string, Guid and nullable forms the same field takes in each
 * class.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MineVik.DataModel.Entities
{


    using Core.Entities;

    /// <summary>
    /// Each property is written as JSON and as an XML attribute, or as an XML element when it is
    /// nullable. JsonProperty pins the JSON key, so
    /// renaming a property keeps the key unless the attribute string changes too.
    /// </summary>
    [DataContract]
    public class History : IHistory
    {
        /// <summary>
        /// ID and EntityID are plain strings, so JSON or XML input is taken as is, with no Guid
        /// parsing or format check.
        /// </summary>
        [XmlAttribute, JsonProperty("ID")]
        public string ID { get; set; }
        [XmlAttribute, JsonProperty("EntityID")]
        public string EntityID { get; set; }
        [XmlAttribute, JsonProperty("HistoryTypeId")]
        public string HistoryTypeId { get; set; }
        /// <summary>
        /// HistoryTypeName is the one field History has that EntityHistory lacks.
        /// </summary>
        [XmlAttribute, JsonProperty("HistoryTypeName")]
        public string HistoryTypeName { get; set; }
        /// <summary>
        /// IsEmail is a non-nullable bool: a missing key leaves false, and a JSON null makes
        /// Json.NET throw because it cannot assign null to a bool.
        /// </summary>
        [XmlAttribute, JsonProperty("IsEmail")]
        public bool IsEmail { get; set; }
        /// <summary>
        /// Unlike EntityHistory, DateCreated here is not nullable; when the JSON omits it the value
        /// stays DateTime.MinValue.
        /// </summary>
        [XmlAttribute, JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }
        [XmlAttribute, JsonProperty("CreatedByEmpID")]
        public string CreatedByEmpID { get; set; }
        /// <summary>
        /// XmlSerializer cannot write a Nullable&lt;T&gt; as an attribute, which is why the
        /// nullable dates and counts here use XmlElement instead.
        /// </summary>
        [XmlElement, JsonProperty("DateUpdated")]
        public DateTime? DateUpdated { get; set; }
        [XmlAttribute, JsonProperty("UpdatedByEmpID")]
        public string UpdatedByEmpID { get; set; }
        [XmlAttribute, JsonProperty("SavedDocument")]
        public string SavedDocument { get; set; }
        /// <summary>
        /// Datetime is a separate value from DateCreated and DateUpdated; in HistoryItem the same
        /// field is a string, so copying across needs a conversion and a rule for null.
        /// </summary>
        [XmlElement, JsonProperty("Datetime")]
        public DateTime? Datetime { get; set; }
        [XmlAttribute, JsonProperty("Key")]
        public string Key { get; set; }
        [XmlAttribute, JsonProperty("Description")]
        public string Description { get; set; }
        /// <summary>
        /// Deleted and Status are both plain bools, so an absent key reads as false rather than as
        /// unknown.
        /// </summary>
        [XmlAttribute, JsonProperty("Deleted")]
        public bool Deleted { get; set; }
        [XmlAttribute, JsonProperty("EmailSubject")]
        public string EmailSubject { get; set; }
        [XmlAttribute, JsonProperty("DocumentText")]
        public string DocumentText { get; set; }
        /// <summary>
        /// Status is a bool here but a byte in Contact and ContactItem.
        /// </summary>
        [XmlAttribute, JsonProperty("Status")]
        public bool Status { get; set; }
        /// <summary>
        /// These keys keep their lowercase names exactly; changing the JsonProperty string changes
        /// what is read and written.
        /// </summary>
        [XmlElement, JsonProperty("staManual")]
        public int? staManual { get; set; }
        [XmlAttribute, JsonProperty("billName")]
        public string billName { get; set; }
        [XmlAttribute, JsonProperty("insName")]
        public string insName { get; set; }
        [XmlAttribute, JsonProperty("staPrintStatus")]
        public string staPrintStatus { get; set; }
        /// <summary>
        /// staPrinted and staEmailed are nullable ints, so null (not set) stays distinct from 0.
        /// </summary>
        [XmlElement, JsonProperty("staPrinted")]
        public int? staPrinted { get; set; }
        [XmlElement, JsonProperty("staEmailed")]
        public int? staEmailed { get; set; }
        /// <summary>
        /// staEmailedTo is free text with no address format check.
        /// </summary>
        [XmlAttribute, JsonProperty("staEmailedTo")]
        public string staEmailedTo { get; set; }
    }

    /// <summary>
    /// Flat contact record: the address is inline as strings, not an IAddress.
    /// </summary>
    [DataContract]
    public class Contact : IContact
    {
        /// <summary>
        /// Contact's record and type ids are strings, while its employee ids further down are
        /// Guids.
        /// </summary>
        [XmlAttribute, JsonProperty("EntityContactId")]
        public string EntityContactId { get; set; }
        [XmlAttribute, JsonProperty("RecordId")]
        public string RecordId { get; set; }
        [XmlAttribute, JsonProperty("EntityContactTypeId")]
        public string EntityContactTypeId { get; set; }
        [XmlAttribute, JsonProperty("EntityContactTypeCode")]
        public string EntityContactTypeCode { get; set; }
        [XmlAttribute, JsonProperty("EntityContactTypeDescription")]
        public string EntityContactTypeDescription { get; set; }
        [XmlAttribute, JsonProperty("Name")]
        public string Name { get; set; }
        [XmlAttribute, JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [XmlAttribute, JsonProperty("LastName")]
        public string LastName { get; set; }
        [XmlAttribute, JsonProperty("IndexName")]
        public string IndexName { get; set; }
        [XmlAttribute, JsonProperty("Called")]
        public string Called { get; set; }
        [XmlAttribute, JsonProperty("Salutation")]
        public string Salutation { get; set; }
        [XmlAttribute, JsonProperty("Address")]
        public string Address { get; set; }
        [XmlAttribute, JsonProperty("City")]
        public string City { get; set; }
        [XmlAttribute, JsonProperty("State")]
        public string State { get; set; }
        [XmlAttribute, JsonProperty("PostalCode")]
        public string PostalCode { get; set; }
        [XmlAttribute, JsonProperty("Country")]
        public string Country { get; set; }
        [XmlAttribute, JsonProperty("Gender")]
        public string Gender { get; set; }
        /// <summary>
        /// BirthDate is a non-nullable DateTime, so a contact with no birth date reads as
        /// DateTime.MinValue, and a JSON null makes Json.NET throw.
        /// </summary>
        [XmlAttribute, JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }
        [XmlAttribute, JsonProperty("Social")]
        public string Social { get; set; }
        [XmlAttribute, JsonProperty("Correspondence")]
        public string Correspondence { get; set; }
        [XmlAttribute, JsonProperty("Notes")]
        public string Notes { get; set; }
        /// <summary>
        /// Index and Status are bytes, so JSON values outside 0 to 255 fail to deserialize.
        /// </summary>
        [XmlAttribute, JsonProperty("Index")]
        public byte Index { get; set; }
        [XmlAttribute, JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Employee ids are Guids here, while History keeps them as strings.
        /// </summary>
        [XmlAttribute, JsonProperty("CreatedByEmpId")]
        public Guid CreatedByEmpId { get; set; }
        /// <summary>
        /// DateUpdated is non-nullable here, unlike History, so a record never updated carries
        /// DateTime.MinValue rather than null.
        /// </summary>
        [XmlAttribute, JsonProperty("DateUpdated")]
        public DateTime DateUpdated { get; set; }
        [XmlAttribute, JsonProperty("UpdatedByEmpId")]
        public Guid UpdatedByEmpId { get; set; }
        [XmlAttribute, JsonProperty("Status")]
        public byte Status { get; set; }
    }

    /// <summary>
    /// Same fields as History except HistoryTypeName, and DateCreated is nullable here.
    /// </summary>
    [DataContract]
    public class EntityHistory : IEntityHistory
    {
        /// <summary>
        /// The JSON keys match History's, so the same payload can be read into either class;
        /// Json.NET skips unknown keys by default, so a HistoryTypeName key is dropped here.
        /// </summary>
        [XmlAttribute, JsonProperty("ID")]
        public string ID { get; set; }
        [XmlAttribute, JsonProperty("EntityID")]
        public string EntityID { get; set; }
        [XmlAttribute, JsonProperty("HistoryTypeId")]
        public string HistoryTypeId { get; set; }
        [XmlAttribute, JsonProperty("IsEmail")]
        public bool IsEmail { get; set; }
        /// <summary>
        /// Nullable here, so it is written as an XML element, while History writes DateCreated as
        /// an attribute; the two classes' XML for the same record differs in shape.
        /// </summary>
        [XmlElement, JsonProperty("DateCreated")]
        public DateTime? DateCreated { get; set; }
        [XmlAttribute, JsonProperty("CreatedByEmpID")]
        public string CreatedByEmpID { get; set; }
        [XmlElement, JsonProperty("DateUpdated")]
        public DateTime? DateUpdated { get; set; }
        [XmlAttribute, JsonProperty("UpdatedByEmpID")]
        public string UpdatedByEmpID { get; set; }
        [XmlAttribute, JsonProperty("SavedDocument")]
        public string SavedDocument { get; set; }
        [XmlElement, JsonProperty("Datetime")]
        public DateTime? Datetime { get; set; }
        [XmlAttribute, JsonProperty("Key")]
        public string Key { get; set; }
        [XmlAttribute, JsonProperty("Description")]
        public string Description { get; set; }
        [XmlAttribute, JsonProperty("Deleted")]
        public bool Deleted { get; set; }
        [XmlAttribute, JsonProperty("EmailSubject")]
        public string EmailSubject { get; set; }
        [XmlAttribute, JsonProperty("DocumentText")]
        public string DocumentText { get; set; }
        [XmlAttribute, JsonProperty("Status")]
        public bool Status { get; set; }
        [XmlElement, JsonProperty("staManual")]
        public int? staManual { get; set; }
        [XmlAttribute, JsonProperty("billName")]
        public string billName { get; set; }
        [XmlAttribute, JsonProperty("insName")]
        public string insName { get; set; }
        [XmlAttribute, JsonProperty("staPrintStatus")]
        public string staPrintStatus { get; set; }
        [XmlElement, JsonProperty("staPrinted")]
        public int? staPrinted { get; set; }
        [XmlElement, JsonProperty("staEmailed")]
        public int? staEmailed { get; set; }
        [XmlAttribute, JsonProperty("staEmailedTo")]
        public string staEmailedTo { get; set; }
    }

    /// <summary>
    /// Plain copy of the History fields with no serialization attributes. Datetime is a string
    /// here, and IsEmail, the employee ids and the sta fields are not carried.
    /// </summary>
    public class HistoryItem
    {
        /// <summary>
        /// No attributes, so the JSON and XML names of these properties follow the property names
        /// as written.
        /// </summary>
        public string ID { get; set; }
        public string EntityID { get; set; }
        public string HistoryTypeId { get; set; }
        public string HistoryTypeName { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so copying a History whose DateUpdated is null needs a
        /// fallback value such as DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public string SavedDocument { get; set; }
        /// <summary>
        /// String form of the History Datetime value; no format is enforced.
        /// </summary>
        public string Datetime { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }
        public string EmailSubject { get; set; }
        public string DocumentText { get; set; }
        /// <summary>
        /// Deleted and Status keep History's bool types, so they copy across directly.
        /// </summary>
        public bool Status { get; set; }
    }

    /// <summary>
    /// Same fields as Contact plus EntityID and Description, with the same thumbnail change
    /// notification as Relationship.
    /// </summary>
    public class ContactItem : Core.IProfileThumbnail, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the event into a local first, so an unsubscribe on another thread between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

            // handler is null when nothing has subscribed, and then the change is silently not
            // reported.
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every notification from this class names "ThumbImageInfo", never EntityType or
        /// ThumbImage themselves, so bindings to those two are not refreshed by it.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string EntityContactId { get; set; }
        public string RecordId { get; set; }
        public string EntityContactTypeId { get; set; }
        public string EntityContactTypeCode { get; set; }
        public string EntityContactTypeDescription { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IndexName { get; set; }
        public string Called { get; set; }
        public string Salutation { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string Social { get; set; }
        public string Correspondence { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Index and Status are bytes, matching Contact, so their values stay within 0 to 255.
        /// </summary>
        public byte Index { get; set; }
        public DateTime DateCreated { get; set; }
        public Guid CreatedByEmpId { get; set; }
        public DateTime DateUpdated { get; set; }
        public Guid UpdatedByEmpId { get; set; }
        public byte Status { get; set; }

        /// <summary>
        /// Name and Description feed ToString; EntityID links the contact to its owning record.
        /// </summary>
        public string Name { get; set; }
        public string EntityID { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Defaults to Contact rather than Relation.
        /// </summary>
        private Core.enumEntityType _EntityType = Core.enumEntityType.Contact;

        /// <summary>
        /// The setter always raises the change and copies the type into _ThumbImageInfo, so an
        /// assignment is never a no-op for listeners.
        /// </summary>
        public Core.enumEntityType EntityType
        {
            get
            { return _EntityType; }
            set
            {
                _EntityType = value;
                // Raises the ThumbImageInfo change on every set, even when the type is unchanged.
                _ThumbImageInfo.EntityType = _EntityType;
                OnPropertyChanged("ThumbImageInfo");
            }
        }

        /// <summary>
        /// Backing store for ThumbImage; a copy of the same array reference is also kept in
        /// _ThumbImageInfo.ThumbImage.
        /// </summary>
        private byte[] thumbimage;

        public byte[] ThumbImage
        {
            get
            {
                return thumbimage;
            }

            set
            {
                // Reference comparison: a new array with equal bytes still notifies.
                if (thumbimage != value)
                {
                    thumbimage = value;
                    // Keeps the thumbnail info's image the same array as thumbimage, so both
                    // getters return one reference; changes to its bytes after the set raise no
                    // notification.
                    _ThumbImageInfo.ThumbImage = thumbimage;
                    OnPropertyChanged("ThumbImageInfo");
                }
            }
        }

        /// <summary>
        /// Holds the EntityType and ThumbImage copies used for the thumbnail; the EntityType and
        /// ThumbImage setters write into it field by field.
        /// </summary>
        private Settings.RecentEntity.sThumbImageInfo _ThumbImageInfo;

        public Settings.RecentEntity.sThumbImageInfo ThumbImageInfo
        {
            get
            { return _ThumbImageInfo; }
            set
            {
                // Replaces the whole value without touching thumbimage or _EntityType, so after
                // this set, ThumbImage and EntityType can differ from the values inside
                // ThumbImageInfo.
                _ThumbImageInfo = value;
                // Raised on every set, with no check that the value changed.
                OnPropertyChanged("ThumbImageInfo");
            }
        }


        public override string ToString()
        {
            // Description is added only when it has a non-space character. For example, Name "A"
            // with Description " " gives "A", and with "B" gives "A (B)". Relationship always adds
            // the brackets.
            return Name + (!string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(Description.Trim()) ? " (" + Description + ")" : string.Empty);
        }
    }

}
