namespace MineVik.DataModel
{

    #region USING STATEMENTS

    using System;

    using System.Xml;
    using DataModel.Core;

    using Newtonsoft.Json;
    using Utility;

    #endregion

    /// <summary>
    /// Serializable authentiction result object for RAR application.
    /// </summary>
    public class AuthenticationResult2 : AuthenticationResult
    {
        private DateTime _PasswordExpirationDate;
        #region PROPERTIES

        [JsonProperty("PasswordExpirationDate")]
        public DateTime PasswordExpirationDate
        {
            get
            {
                return _PasswordExpirationDate;
            }
            set
            {
                _PasswordExpirationDate = value;
            }
        }

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Handles PasswordExpirationDate here and passes every other element to the base.
        /// </summary>
        public override void ReadElement(XmlReader reader, string elementName)
        {
            try
            {
                if (elementName.Equals("PasswordExpirationDate"))
                {
                    // DateTime.Parse uses the current culture, so the text must match the format
                    // that culture expects.
                    PasswordExpirationDate = DateTime.Parse(reader.Value);
                }
                else
                {
                    base.ReadElement(reader, elementName);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

        /// <summary>
        /// This overrides the base method. A call made through an AuthenticationResult
        /// reference runs this version and writes the expiration date after the base content.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // base class first
            base.WriteXml(writer);

            try
            {
                // ToString() uses the current culture's default format.
                writer.WriteAttributeString("PasswordExpirationDate", PasswordExpirationDate.ToString());
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }
        #endregion
    }
}
