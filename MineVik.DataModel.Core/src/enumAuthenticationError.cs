/*
 * Authentication error codes for a data contract; each member has an EnumMember string equal to
 * its number, and some codes have a second name.
 */
using System.Runtime.Serialization;

namespace MineVik.DataModel.Core
{
    [DataContract]
    public enum enumAuthenticationError
    {
        [EnumMember(Value = "0")]
        None = 0,
        [EnumMember(Value = "1")]
        SessionTokenMissing = 1,
        /// <summary>
        /// From here on values are implicit and count up from SessionTokenMissing = 1, so
        /// InvalidSessionToken is 2 and ServerUnavailable is 17; the EnumMember strings match the
        /// numbers only while this order holds.
        /// </summary>
        [EnumMember(Value = "2")]
        InvalidSessionToken,
        [EnumMember(Value = "3")]
        SessionTokenExpired,
        [EnumMember(Value = "4")]
        InvalidUserNameOrPassword,
        [EnumMember(Value = "5")]
        PasswordExpired,
        [EnumMember(Value = "6")]
        PasswordMustBeChanged,
        [EnumMember(Value = "7")]
        ClientNotActivated,
        [EnumMember(Value = "8")]
        ClientNotSpecified,
        [EnumMember(Value = "9")]
        ClientNotKnown,
        [EnumMember(Value = "10")]
        UserNameMissing,
        [EnumMember(Value = "11")]
        PasswordMissing,
        [EnumMember(Value = "12")]
        InvalidCatchAll,
        [EnumMember(Value = "13")]
        AccessDenied,
        [EnumMember(Value = "14")]
        AccessRevoked,
        [EnumMember(Value = "15")]
        ClientIDOrSecretKeyInvalid,
        [EnumMember(Value = "16")]
        InvalidClientId,
        [EnumMember(Value = "17")]
        ServerUnavailable,

        // Names the app uses for the members above.
        SessionExpired = SessionTokenExpired,
        /// <summary>
        /// Each alias shares its target's value, so InvalidUsernameOrPassword and
        /// InvalidUserNameOrPassword both equal 4 and compare equal.
        /// </summary>
        InvalidUsernameOrPassword = InvalidUserNameOrPassword,
        ClientIdNotActivated = ClientNotActivated,
        ClientIdNotSpecified = ClientNotSpecified,
        ClientIdNotRecognized = ClientNotKnown,
        UserNameNotSpecified = UserNameMissing,
        CatchAll = InvalidCatchAll
    }
}
