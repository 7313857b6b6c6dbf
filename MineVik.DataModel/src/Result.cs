/*
 * Carries a success flag, a code and a message. JSON maps them by property name. For XML, WriteXml
 * writes each value as a child element and ReadXml reads them back by element name. The class does
 * not declare IXmlSerializable, so XmlSerializer does not call these methods by itself.
 */
namespace MineVik.DataModel
{
    using System;
    using Newtonsoft.Json;
    using Utility;
    using System.Xml;
    using System.Xml.Schema;

    public class Result
    {
        

        /// <summary>
        /// With these defaults, an untouched Result reads as failed, with an empty code and
        /// message.
        /// </summary>
        private bool _Success = false;
        private string _Code = string.Empty;
        private string _Message = string.Empty;

        #region PROPERTIES
        [JsonProperty("Success")]
        public bool Success
        {
            get
            {
                return _Success;
            }
            set
            {
                _Success = value;
            }
        }
      
        [JsonProperty("Code")]
        public string Code
        {
            get
            {
                return _Code;
            }
            set
            {
                _Code = value;
            }
        }

        [JsonProperty("Message")]
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
            }
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads to the end of the whole reader, not just one element. Every Success, Code or
        /// Message element found from here on is applied, and a later one overwrites an earlier one
        /// with the same name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    //// check for element
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        string elementName = reader.LocalName;
                        // An empty element such as <Code/> carries no text and leaves its property
                        // unchanged.
                        if (reader.IsEmptyElement)
                            continue;
                        reader.Read();

                        // After Read the reader sits on the element's first content; if that
                        // content is a nested element there is no value, so nothing is set.
                        if (reader.HasValue && elementName != null)
                            switch (elementName)
                            {
                                case "Success":
                                    // bool.Parse accepts "True"/"False" as WriteXml writes them.
                                    // Other text throws and ends the read in the catch, keeping
                                    // the values already set.
                                    Success = bool.Parse(reader.Value);
                                    break;

                                case "Code":
                                    Code = reader.Value;
                                    break;

                                case "Message":
                                    Message = reader.Value;
                                    break;

                            }
                    }


                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

        /// <summary>
        /// Writes child elements, the form ReadXml reads back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                writer.WriteElementString("Success", Success.ToString());
                // WriteElementString writes a null Code or Message as an empty element, which
                // ReadXml then skips.
                writer.WriteElementString("Code", Code);
                writer.WriteElementString("Message", Message);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }
        #endregion
    }
}
