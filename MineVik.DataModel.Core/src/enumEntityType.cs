/*
 * Assigns each entity kind a fixed integer that is sent as its matching EnumMember string, and
 * adds alias names that share those integers.
 */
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
        EntityContact,
        /// <summary>
        /// The explicit 12 equals what implicit numbering already gives after EntityContact (11);
        /// if a member is inserted above, EntityContact would also become 12 and share Person's
        /// value.
        /// </summary>
        [EnumMember(Value = "12")]
        Person = 12,
        /// <summary>
        /// Relation and every later member count on from Person, so Relation is 13 and Personel
        /// ends at 28.
        /// </summary>
        [EnumMember(Value = "13")]
        Relation,
        [EnumMember(Value = "14")]
        Appointment,
        [EnumMember(Value = "15")]
        Facility,
        [EnumMember(Value = "16")]
        Other,
        [EnumMember(Value = "17")]
        General,
        [EnumMember(Value = "18")]
        Comp,
        [EnumMember(Value = "19")]
        Team,
        [EnumMember(Value = "20")]
        Quote,
        [EnumMember(Value = "21")]
        Subscriber,
        [EnumMember(Value = "22")]
        NonPatient_ER,
        [EnumMember(Value = "23")]
        DoctorContact,
        [EnumMember(Value = "24")]
        Branch,
        [EnumMember(Value = "25")]
        Document,
        [EnumMember(Value = "26")]
        Insurance,
        [EnumMember(Value = "27")]
        NonUser,
        [EnumMember(Value = "28")]
        Personel,

        // Other names the callers use for the members above.
        PATIENT = Patient,
        etPatient = Patient,
        Client = BillingParty,
        Billing = BillingParty,
        BILLING_UNIT = BillingParty,
        etBillingParty = BillingParty,
        DOCTOR = Doctor,
        Doctors = Doctor,
        etDoctor = Doctor,
        EMPLOYEE = Employee,
        etEmployee = Employee,
        PersonalAddressBook = AddressBook,
        Contact = EntityContact,
        /// <summary>
        /// etPerson resolves to 12 through Person, so it follows Person if that value ever changes.
        /// </summary>
        etPerson = Person

    }
}
