using System.Xml.Serialization;
using System.Xml.Schema;
using MineVik.Utility;
namespace MineVik.VoiceCommand.DataModel.Core
{
    public enum enumVoiceCommandType
    { 
        /// <summary>
        /// Explicit values pin the wire form: Unknown is 0, Chair is 1.
        /// </summary>
        [XmlEnum("0")]
        Unknown,
        [XmlEnum("1")]
        Chair,
        // The app names the Chair command ChairTiming.
        ChairTiming = Chair,
        [XmlEnum("2")]
        Times
    }
}
