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
        AzureNotAuthorized,
        [EnumMember(Value = "7")]
        SessionError = 7,
        [EnumMember(Value = "8")]
        SessionExpired,

        // Names the app uses for the members above: a session that began is ready for the login;
        // a reply that names no result (none came) is a failed one.
        Fail = Unknown,
        Complete = ReadyToAuthenticate,
        SuccessPINLogin = ReadyToAuthenticate,
        SuccessUsernamePasswordLogin = ReadyToAuthenticate,
        NotActivated = ClientNotActivated,
        SessionError_InvalidClientID = ClientNotKnown
    }
}
