/*
 * Patient details a GPS page item can show, each written to XML as its number in text.
 */
using System.Xml.Serialization;

namespace MineVik.MineVik
{
    public enum enumGpsPageItem
    {
        /// <summary>
        /// XmlEnum makes XmlSerializer write and read "0" to "8" instead of member names. Unknown
        /// is also the enum's default value.
        /// </summary>
        [XmlEnum("0")]
        Unknown = 0,
        [XmlEnum("1")]
        PatientBirthdate = 1,
        [XmlEnum("2")]
        PatientProfImage= 2,
        [XmlEnum("3")]
        AppointmentType = 3,
        [XmlEnum("4")]
        ProviderName = 4,
        [XmlEnum("5")]
        WaitMinutes = 5,
        [XmlEnum("6")]
        EarlyLateMinutes = 6,
        [XmlEnum("7")]
        InStatusTime = 7,
        [XmlEnum("8")]
        SignInTime = 8,
    }
}
