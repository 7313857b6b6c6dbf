/*
 * Client deactivation outcomes for a data contract; the implicit values run from 0 to 5 in
 * declaration order, and each EnumMember string equals its member's number.
 */
using System.Runtime.Serialization;

namespace MineVik.DataModel.Core
{
    [DataContract]
    public enum enumClientDeactivationResult
    {
        [EnumMember(Value = "0")]
        Unknown = 0,
        [EnumMember(Value = "1")]
        DeactivationSucceeded,
        [EnumMember(Value = "2")]
        DeactivationFailed,
        [EnumMember(Value = "3")]
        DeactivationRequestMissing,
        [EnumMember(Value = "4")]
        ClientDeactivatedAndFlagsReset,
        [EnumMember(Value = "5")]
        ClientDeactivatedFlagsNotResetBecauseNotFunctional
    }
}
