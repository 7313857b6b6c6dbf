/*
 * Session states for a data contract, numbered 0 to 5 in declaration order, each with a matching
 * EnumMember string.
 */
using System.Runtime.Serialization;
namespace MineVik.DataModel.Core
{
    [DataContract]
    public enum enumSessionStatus
    {
        [EnumMember(Value = "0")]
        Unknown = 0,
        [EnumMember(Value = "1")]
        Ok,
        [EnumMember(Value = "2")]
        Missing,
        [EnumMember(Value = "3")]
        Expired,
        [EnumMember(Value = "4")]
        Invalid,
        [EnumMember(Value = "5")]
        UnknownClient,

        // Names the data layer uses for the members above.
        SessionUnknown = Unknown,
        /// <summary>
        /// Active is another name for Ok, so both equal 1, just as SessionUnknown equals Unknown at
        /// 0.
        /// </summary>
        Active = Ok
    }
}
