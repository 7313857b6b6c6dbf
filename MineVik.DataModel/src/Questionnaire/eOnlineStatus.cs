/*
 * Online status steps for questionnaires. Each XmlEnum name matches its member, so XML holds text
 * such as "Partially_Submitted".
 */
using System.Xml.Serialization;

namespace MineVik.DataModel.Questionnaire
{
    public enum eOnlineStatus
    {
        [XmlEnum("None")] None,
        [XmlEnum("Sent")] Sent,
        [XmlEnum("Viewing")] Viewing,
        [XmlEnum("Partially_Submitted")] Partially_Submitted,
        [XmlEnum("Submitted")] Submitted,
        [XmlEnum("Sent_To_Email_Queue")] Sent_To_Email_Queue,
        [XmlEnum("Signed")] Signed,
        [XmlEnum("Processed")] Processed
    }
}
