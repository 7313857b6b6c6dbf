/*
 * Flags for client operating systems; Android | iOS gives 3, and XmlEnum writes each member as its
 * number.
 */
using System;
using System.Xml.Serialization;

namespace MineVik.DataModel.Core.Aquarium
{
    [Flags]
    public enum enumClientOS
    {
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        Android = 1,
        [XmlEnum("2")]
        iOS = 2
    }
}
