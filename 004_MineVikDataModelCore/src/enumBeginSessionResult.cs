using System.Runtime.Serialization;

namespace MineVik.DataModel.Core
{
    /// <summary>
    /// Result of starting a session; only ReadyToAuthenticate lets login proceed to credentials.
    /// </summary>
    [DataContract]
    public enum enumBeginSessionResult
    {
        [EnumMember(Value = "0")]
        Unknown = 0,
        /// <summary>
        /// Implicit numbering: adding a member above shifts later values out of step with their
        /// EnumMember strings.
        /// </summary>
        [EnumMember(Value = "1")]
        ReadyToAuthenticate,
        [EnumMember(Value = "2")]
        ClientNotActivated,
        [EnumMember(Value = "3")]
        ClientNotSpecified,
        [EnumMember(Value = "4")]
        ClientNotKnown,
        [EnumMember(Value = "5")]
        AzureNotAuthorized
    }
}
