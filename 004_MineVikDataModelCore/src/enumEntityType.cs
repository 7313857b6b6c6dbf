using System.Runtime.Serialization;

namespace MineVik.DataModel.Core
{
    /// <summary>
    /// Members have no explicit values, so numbering follows declaration order; keep it matching
    /// the EnumMember strings.
    /// </summary>
    [DataContract]
    public enum enumEntityType
    {
        /// <summary>
        /// Patient is 0, the default for an unset field of this type.
        /// </summary>
        [EnumMember(Value = "0")]
        Patient,
        [EnumMember(Value = "1")]
        BillingParty,
        [EnumMember(Value = "2")]
        Doctor,
        [EnumMember(Value = "3")]
        Employee,
        [EnumMember(Value = "4")]
        NonPatient,
        [EnumMember(Value = "5")]
        School,
        [EnumMember(Value = "6")]
        OtherReferral,
        [EnumMember(Value = "7")]
        AddressBook,
        [EnumMember(Value = "8")]
        InsuranceCompany,
        [EnumMember(Value = "9")]
        Location,
        [EnumMember(Value = "10")]
        Employer,
        [EnumMember(Value = "11")]
        EntityContact

    }
}
