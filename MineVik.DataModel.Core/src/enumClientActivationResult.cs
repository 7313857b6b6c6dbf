/*
 * Client activation outcomes for a data contract; after Unknown = 0 the values count up by one,
 * matching their EnumMember strings "1" to "5".
 */
using System.Runtime.Serialization;

namespace MineVik.DataModel.Core
{
    [DataContract]
    public enum enumClientActivationResult
    {
        [EnumMember(Value = "0")]
        Unknown = 0,
        [EnumMember(Value = "1")]
        ActivationSucceeded,
        [EnumMember(Value = "2")]
        AlreadyActivated,
        [EnumMember(Value = "3")]
        ActivationFailed,
        [EnumMember(Value = "4")]
        NotLicensed,
        [EnumMember(Value = "5")]
        ActivationRequestMissing
    }
}
