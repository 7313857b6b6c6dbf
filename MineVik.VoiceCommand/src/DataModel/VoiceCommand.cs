/*
 * Holds a voice command and serializes it by hand as two attributes on one element: the command
 * type as its integer value and the free-text parameters. ReadXml finds the attributes by name, so
 * it must use the same names that WriteXml writes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using MineVik.Utility;
using MineVik.VoiceCommand.DataModel.Core;

namespace MineVik.VoiceCommand.DataModel
{
    [DataContractAttribute]
    public class VoiceCommand : IVoiceCommand, IXmlSerializable
    {
        #region Properties
        [XmlAttributeAttribute()]
        public enumVoiceCommandType CommandType { set; get; }

        [XmlAttributeAttribute()]
        public string Parameters { set; get; }

        #endregion Properties

        #region IXmlSerializable methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {               
                this.CommandType = (enumVoiceCommandType)SerializationHelpers.GetAttributeInt("CommandType", reader);               
                this.Parameters = SerializationHelpers.GetAttributeStr("Parameters", reader);                

                // Only attributes are read, so this single Read moves the reader past the element
                // and the caller continues from the next node.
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
                // The enum is written as its integer, so Chair and its alias ChairTiming become
                // "1" and Times becomes "2". These match the XmlEnum values.
                writer.WriteAttributeString("CommandType", ((int)this.CommandType).ToString());
                writer.WriteAttributeString("Parameters", this.Parameters);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        #endregion IXmlSerializable methods
    }
}
