/*
 * Kinds of media file source, written to XML as "0" and "1" rather than by name.
 */
using System.Xml.Serialization;

namespace MineVik.DataModel.Core.Aquarium
{
    public enum enumFileSourceType
    {
        [XmlEnum("0")]
        EncryptedFile = 0,
        [XmlEnum("1")]
        Streaming = 1
    }
}
