namespace MineVik.DataModel
{
    #region USING STATEMENTS
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using Utility;
    using System.Xml.Schema;
    #endregion
    
    /// <summary>
    /// Helper class to serialize a generic type list object.
    /// </summary>
    /// <typeparam name="T">Type of an IXmlSerializable object contained in the list</typeparam>
    public class GenericSerializableList<T> : List<T>, IXmlSerializable where T : IXmlSerializable, new()
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads each item element inside the list's element, turning it into a T through the
        /// serialization helper, and stops at the list's end element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                bool isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (isEmpty)
                    return;

                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    T item = SerializationHelpers.DeserializeObjectFromXmlString<T>(reader.ReadOuterXml());

                    // Items the helper cannot build come back null and are skipped.
                    if (item != null)
                        Add(item);
                }

                reader.ReadEndElement();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

        /// <summary>
        /// Each item goes in its own element named after T's type name, for example "Employee". The
        /// item then writes its own attributes inside it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                foreach (T element in this)
                {
                    writer.WriteStartElement(typeof(T).Name);

                    element.WriteXml(writer);

                    writer.WriteEndElement();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }
        #endregion
    }	
}
