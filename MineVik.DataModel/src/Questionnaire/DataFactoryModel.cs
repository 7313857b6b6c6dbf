/*
 * Defines questionnaire data types. A factory returns an IEmployee. Employee carries an ID and a
 * name, and PatientQuestionnaireInfo describes one patient questionnaire. Employee reads and
 * writes its three values as XML attributes and compares by ID. PatientQuestionnaireInfo reads its
 * values from attributes through SerializationHelpers and clears any lock date falling in 1899.
 * Both carry JSON property names, and exceptions during XML handling are caught and passed to
 * ExceptionHandler.
 */
namespace MineVik.DataModel.Questionnaire
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using Core.Questionnaire;
    using Utility;
    using Core;

    public class DataFactoryModel
    {
        #region CREATOR METHODS

        /// <summary>
        /// Callers receive the interface type; each call returns a new Employee whose ID and names
        /// are all null.
        /// </summary>
        public static IEmployee GetEmployee()
        {
            return new Employee();
        }

        #endregion
    }

    #region Employee, photo, webcam...
    /// <summary>
    /// In XML an employee is a single element whose attributes are ID, FirstName and LastName.
    /// </summary>
    [DataContract]
    public class Employee : IEmployee, IXmlSerializable
    {
        #region IEmployeeInfo
        [JsonProperty("ID")]
        public string ID
        {
            get;
            set;
        }

        [JsonProperty("FirstName")]
        public string FirstName
        {
            get;
            set;
        }

        [JsonProperty("LastName")]
        public string LastName
        {
            get;
            set;
        }
        #endregion

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the attribute values while the reader is on the start tag. The single Read
        /// afterwards then moves past that tag and does not walk any child content.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                FirstName = SerializationHelpers.GetAttributeStr("FirstName", reader);
                LastName = SerializationHelpers.GetAttributeStr("LastName", reader);

                reader.Read();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // These attribute names match the ones ReadXml looks up, so a written Employee
                // reads back with the same values.
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("FirstName", FirstName);
                writer.WriteAttributeString("LastName", LastName);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            // With both names null or empty, only the ID is shown. Otherwise the result is "Last,
            // First": LastName "Lee" with FirstName "Ann" gives "Lee, Ann". If only one name is
            // set, the other side is blank, as in "Lee, ".
            if(String.IsNullOrEmpty(FirstName) && String.IsNullOrEmpty(LastName))
                return ID;

            return String.Format("{0}, {1}", LastName, FirstName);
        }

        /// <summary>
        /// Equal only to an object whose runtime type is exactly Employee, so derived types never
        /// match, and whose ID equals this one. Two Employees with null IDs compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(Employee))
                if (((Employee)obj).ID == this.ID)
                    return true;
            return false;
        }
        #endregion
    }
    #endregion

    #region PatientQuestionnaireInfo

    /// <summary>
    /// Summary of one patient questionnaire. In XML, ReadXml takes every value from attributes of
    /// the current element.
    /// </summary>
    [DataContract]
    public class PatientQuestionnaireInfo : IXmlSerializable
    {
        #region IPatientQuestionnaireInfo

        ///<summary>
        /// Patient questionnaire ID.
        ///</summary>
        [XmlAttribute]                 // need explicit attribute specifying since we use properties to access instance variables
        [JsonProperty("ID")]            // attribute name
        public string ID
        {
            get; 
            set;
        }

        /// <summary>
        /// Source questionnaire Id.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("QuestionnaireID")]
        public string QuestionnaireID
        {
            get; 
            set;
        }

        /// <summary>
        /// Patient questionnaire Name.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("Name")]
        public string Name
        {
            get; 
            set;
        }

        /// <summary>
        /// Patient questionnaire Descriptive text.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("Description")]
        public string Description
        {
            get; 
            set;
        }

        /// <summary>
        /// Patient questionnaire Online status.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("OnlineStatus")]
        public string OnlineStatus
        {
            get; 
            set;
        }

        /// <summary>
        /// Patient questionnaire Online Publish indicator.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("PublishOnline")]
        public bool PublishOnline
        {
            get; 
            set;
        }

        /// <summary>
        /// QuestionnaireFactory Date created.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("DateCreated")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateCreated
        {
            get; 
            set;
        }

        /// <summary>
        /// Date and time the Patient questionnaire was locked.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("DateLocked")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DateLocked
        {
            get; 
            set;
        }

        /// <summary>
        /// Date (and time) the linked patient sent this questionnaire online.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("OnlineSubmissionDate")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime OnlineSubmissionDate
        {
            get; 
            set;
        }

        #endregion

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Each value is looked up by attribute name, so the order of these calls does not
                // depend on the attribute order in the XML.
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                QuestionnaireID = SerializationHelpers.GetAttributeStr("QuestionnaireID", reader);
                OnlineStatus = SerializationHelpers.GetAttributeStr("OnlineStatus", reader);
                Name = SerializationHelpers.GetAttributeStr("Name", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                PublishOnline = SerializationHelpers.GetAttributeBool("PublishOnline", reader);
                DateCreated = SerializationHelpers.GetAttributeDate("DateCreated", reader);
                DateLocked = SerializationHelpers.GetAttributeDate("DateLocked", reader);
                
                // a missing DateLocked may arrive as 1899-12-30; treat it as no date
                string sAsString = DateLocked.Year.ToString();
                // Comparing the year as text is the same as DateLocked.Year == 1899. Any date in
                // 1899, not only the 30th of December, is reset to new DateTime(), which is
                // DateTime.MinValue.
                if( sAsString.Equals("1899"))
                {
                    DateLocked = new DateTime();
                }
                // Read after the DateLocked check, so the 1899 reset does not apply to
                // OnlineSubmissionDate.
                OnlineSubmissionDate = SerializationHelpers.GetAttributeDate("OnlineSubmissionDate", reader);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
        }
        #endregion

        public string GetDisplayName()
        {
            // "d" uses the current culture's short date pattern, so the text is the creation date,
            // " - ", then Name. An unset DateCreated shows DateTime.MinValue's date.
            return DateCreated.ToString("d") +  " - " + Name;
        }
    }
    #endregion
}
