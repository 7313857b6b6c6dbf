/*
 * Holds the outcome of an authentication request: the employee ID, a success flag and an error
 * value. It maps to JSON through property names and to XML through IXmlSerializable. WriteXml
 * writes all three values as attributes of an element the caller has already opened. ReadXml reads
 * attributes first, then any child elements. Each name/value pair goes through the virtual
 * ReadElement, so a derived class can claim extra names and hand the rest back to this one.
 * Exceptions in either direction are caught and passed to ExceptionHandler.HandleException.
 */
namespace MineVik.DataModel
{
    #region USING STATEMENTS
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using DataModel.Core;
    using Newtonsoft.Json;
    using Utility;
    using System.Xml.Schema;
    #endregion
    
    /// <summary>
    /// Serializable authentiction result object.
    /// </summary>
    public class AuthenticationResult : IXmlSerializable
    {
        /// <summary>
        /// Starts as an empty string rather than null, so readers of AuthenticatedEmpID get a
        /// string even when no ID was ever set.
        /// </summary>
        private string _AuthenticatedEmpID = string.Empty;
        private Boolean _IsAuthenticated = false;
        /// <summary>
        /// Holds the enum's default zero value until the constructor, the setter or ReadElement
        /// assigns it.
        /// </summary>
        private enumAuthenticationError _AuthenticationError;

        #region PROPERTIES
        /// <summary>
        /// Authenticated employee ID.
        /// </summary>
        [JsonProperty("AuthenticatedEmpID")]
        public string AuthenticatedEmpID
        {
            get { return _AuthenticatedEmpID; }
            set { _AuthenticatedEmpID = value; }
        }

        /// <summary>
        /// Result of authentication request.
        /// </summary>
        [JsonProperty("IsAuthenticated")]
        public Boolean IsAuthenticated
        {
            get { return _IsAuthenticated; }
            set { _IsAuthenticated = value; }
        }

        /// <summary>
        /// Description of authentication error.
        /// </summary>
        [JsonProperty("AuthenticationError")]
        public enumAuthenticationError AuthenticationError
        {
            get { return _AuthenticationError; }
            set { _AuthenticationError = value; }
        }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthenticationResult() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bIsAuthenticated">Result of authentication request.</param>
        /// <param name="sAuthenticationError">Description of authentication error.</param>
        public AuthenticationResult(Boolean bIsAuthenticated, enumAuthenticationError sAuthenticationError)
        {
            // This overload leaves AuthenticatedEmpID at its empty default; callers set it
            // separately if needed.
            _IsAuthenticated = bIsAuthenticated;
            _AuthenticationError = sAuthenticationError;
        }
        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Returns null, so the XML shape is defined only by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Maps one name/value pair onto a property. The reader must already sit on the node whose
        /// Value holds the text: an attribute, or the text node inside a child element. Unknown
        /// names are ignored, which lets ReadXml pass every attribute and element through.
        /// AuthenticationResult2 overrides this to take PasswordExpirationDate and defers the other
        /// names here.
        /// </summary>
        public virtual void ReadElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case "AuthenticatedEmpID":
                    AuthenticatedEmpID = reader.Value;
                    break;

                case "IsAuthenticated":
                    // Boolean.Parse accepts "True"/"False" in any case, which matches what
                    // WriteXml writes; other text throws a FormatException that reaches the catch
                    // in ReadXml.
                    IsAuthenticated = Boolean.Parse(reader.Value);
                    break;

                case "AuthenticationError":
                    // Enum.Parse takes the member name that WriteXml writes. The match is
                    // case-sensitive, and an unknown name throws ArgumentException.
                    AuthenticationError = (enumAuthenticationError)Enum.Parse(typeof(enumAuthenticationError), reader.Value);
                    break;
            }
        }

        /// <summary>
        /// Reads the attributes that WriteXml writes, then any child elements up to this element's
        /// own end tag. For each start element it steps onto the next node and, if that node has a
        /// value, hands it to ReadElement with the element's name.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            try
            {
                // Skips whitespace and declarations, so Depth and IsEmptyElement below describe
                // this object's own element.
                reader.MoveToContent();
                int startDepth = reader.Depth;
                // Captured before visiting attributes, because IsEmptyElement only applies while
                // the reader is positioned on the element node itself.
                bool isEmpty = reader.IsEmptyElement;
                if (reader.MoveToFirstAttribute())
                {
                    do
                    {
                        // On an attribute node, LocalName is the attribute name and Value is its
                        // text, so attributes go through ReadElement the same way child elements
                        // do; this is how WriteXml's output is read back.
                        ReadElement(reader, reader.LocalName);
                    } while (reader.MoveToNextAttribute());
                    // Returns to the element so the next Read steps into its content instead of
                    // continuing from the last attribute.
                    reader.MoveToElement();
                }

                if (isEmpty)
                {
                    // Consumes a self-closing element so the caller's reader is left on the
                    // following node.
                    reader.Read();
                    return;
                }

                // Depth > startDepth keeps the loop inside this element; the loop ends on the
                // first node back at the start depth, normally this element's end tag.
                while (reader.Read() && reader.Depth > startDepth)
                {
                    //// check for element
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // An empty child such as <Code/> has no text, so it is skipped and its
                        // property keeps its current value.
                        if (reader.IsEmptyElement)
                            continue;

                        string elementName = reader.LocalName;
                        // Steps onto the child's first content node; for
                        // <AuthenticatedEmpID>E1</AuthenticatedEmpID> this is the text node
                        // holding E1.
                        reader.Read();

                        // If the child's first content is another element rather than text,
                        // HasValue is false and the child is passed over.
                        if (reader.HasValue)
                            ReadElement(reader, elementName);
                    }
                }

                // Consumes this element's end tag so the reader is left just past the whole
                // object.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                    reader.Read();
            }
            catch (Exception exc)
            {
                // Parse errors from ReadElement land here too, so values read before the failure
                // stay set and later ones are never read.
                ExceptionHandler.HandleException(exc, true);
            }
        }

        /// <summary>
        /// Writes attributes only, onto an element already opened by the caller, for example
        /// GenericSerializableList.WriteXml's WriteStartElement.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("IsAuthenticated", IsAuthenticated.ToString());
                writer.WriteAttributeString("AuthenticatedEmpID", AuthenticatedEmpID);
                // The enum is written by member name, the form Enum.Parse in ReadElement reads
                // back.
                writer.WriteAttributeString("AuthenticationError", AuthenticationError.ToString());
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }
        #endregion
    }
}
