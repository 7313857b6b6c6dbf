/*
 * Holds one free-text answer as flat attributes and converts it to and from XML by hand, with no
 * child elements. PatientAnswer keeps a list of these and writes each one as an XML string inside
 * its PatientCustomAnswers element. It reads them back from CustomAnswer elements in its namespace
 * through DeserializeObjectFromXElement. The same names serve as XML attributes and JSON
 * properties.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using MineVik.Utility;
using MineVik.DataModel.Core;

namespace MineVik.DataModel.Questionnaire
{
    /// <summary>
    /// Free-text answer a patient gives against an answer choice. It links to the choice through
    /// AnswerID and to the recorded answer through PatientAnswerID.
    /// </summary>
    public class CustomAnswer : IXmlSerializable
    {
        /// <summary>
        /// Each property's XML and JSON names match the string literals in ReadXml and WriteXml, so
        /// renaming a property means updating those literals too.
        /// </summary>
        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("AnswerID")]
        public string AnswerID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("PatientAnswerID")]
        public string PatientAnswerID { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("ValueStr")]
        public string ValueStr { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("Index")]
        public int Index { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("Status")]
        public bool Status { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute]
        [Newtonsoft.Json.JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }

        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable result when no schema is supplied.
            return null;
        }

        /// <summary>
        /// Reads attributes only. A failure goes to ExceptionHandler and is not rethrown here, so
        /// properties read before it keep their new values and the rest keep their old ones.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                AnswerID = SerializationHelpers.GetAttributeStr("AnswerID", reader);
                PatientAnswerID = SerializationHelpers.GetAttributeStr("PatientAnswerID", reader);
                ValueStr = SerializationHelpers.GetAttributeStr("ValueStr", reader);
                // Booleans are written in lowercase, so GetAttributeBool must accept "true" and
                // "false".
                Status = SerializationHelpers.GetAttributeBool("Status", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                Index = SerializationHelpers.GetAttributeInt("Index", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                // ReadXml looks attributes up by name, so this write order does not need to match
                // its read order.
                writer.WriteAttributeString("AnswerID", AnswerID);
                writer.WriteAttributeString("PatientAnswerID", PatientAnswerID);
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("ValueStr", ValueStr);
                // bool.ToString() gives "True"/"False". Lowercasing produces the "true"/"false"
                // form that XML Schema booleans use.
                writer.WriteAttributeString("Status", Status.ToString().ToLower());
                writer.WriteAttributeString("ExistsInDatabase", ExistsInDatabase.ToString().ToLower());
                writer.WriteAttributeString("Deleted", Deleted.ToString().ToLower());
                writer.WriteAttributeString("Dirty", Dirty.ToString().ToLower());
                // Index is written as its plain integer text, which GetAttributeInt parses back in
                // ReadXml.
                writer.WriteAttributeString("Index", Index.ToString());
            }
            catch (Exception ex)
            {
                // A failure partway through leaves the attributes already written on the writer,
                // so the output element may be incomplete.
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
