/*
 * Holds a care-call type record (ID, description, index and three flags) and maps it to and from
 * XML attributes on the current element. ReadXml reads each value through the string, int and bool
 * helpers, and WriteXml writes them in the same order, turning the int and the bools into text. No
 * property has a JsonProperty name, so Json.NET uses the property names as written.
 */
using MineVik.DataModel.Core.CareCalls;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MineVik.DataModel.CareCalls
{
    [DataContract(Name = "CareCallType")]
    public class CareCallType : ICareCallType
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Index is written as decimal text, so 3 becomes "3".
        /// </summary>
        [XmlAttribute(AttributeName = "Index")]
        public int Index { get; set; }

        [XmlAttribute(AttributeName = "Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute(AttributeName = "Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute(AttributeName = "ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                ID = Utility.SerializationHelpers.GetAttributeStr("ID", reader);
                Description = Utility.SerializationHelpers.GetAttributeStr("Description", reader);
                Index = Utility.SerializationHelpers.GetAttributeInt("Index", reader);
                Deleted = Utility.SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = Utility.SerializationHelpers.GetAttributeBool("Dirty", reader);
                ExistsInDatabase= Utility.SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
            }
            catch (Exception ex)
            {
                // The assignments run in sequence, so after a failure the properties read before
                // it hold new values and the later ones keep their old values.
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("ID", this.ID);
                writer.WriteAttributeString("Description", this.Description);
                writer.WriteAttributeString("Index", this.Index.ToString());
                // bool.ToString produces True or False, so a deleted record is written with
                // Deleted="True".
                writer.WriteAttributeString("Deleted", this.Deleted.ToString());
                writer.WriteAttributeString("Dirty", this.Dirty.ToString());
                writer.WriteAttributeString("ExistsInDatabase", this.ExistsInDatabase.ToString());
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
