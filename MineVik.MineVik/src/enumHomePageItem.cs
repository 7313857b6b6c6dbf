/*
 * Home page entries. XmlEnum attributes make XML serialization write and read each entry as its
 * number string, 0 through 10, rather than its member name.
 */
using System.Xml.Serialization;

namespace MineVik.MineVik
{
    public enum enumHomePageItem
    {
        [XmlEnum("0")]
        Unknown,
        [XmlEnum("1")]
        Patient,
        [XmlEnum("2")]
        BillingParty,
        [XmlEnum("3")]
        Doctor,
        [XmlEnum("4")]
        Schedule,
        [XmlEnum("5")]
        Questionnaire,
        [XmlEnum("6")]
        Aquarium,
        [XmlEnum("7")]
        CareCalls,
        [XmlEnum("8")]
        TxCardImageCapture,
        [XmlEnum("9")]
        CaptureSignature,
        [XmlEnum("10")]
        VoiceCommand
    }
}
