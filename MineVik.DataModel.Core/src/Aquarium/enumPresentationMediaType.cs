/*
 * Media kinds of a presentation; XmlEnum writes them as "0", "1" and "2", with 0 meaning Unknown.
 */
using System.Xml.Serialization;

namespace MineVik.DataModel.Core.Aquarium
{
    public enum enumPresentationMediaType
    {
        [XmlEnum("0")]
        Unknown = 0,
        [XmlEnum("1")]
        Movie = 1,
        [XmlEnum("2")]
        Image = 2
    }
}
