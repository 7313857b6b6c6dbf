/*
 * Contact data for a messaging thread entity: display fields, secure and login flags, and three
 * lists. The lists hold phone numbers, specialty selections and next appointment selections, and
 * each starts empty rather than null. The nested DTOs each carry one row of those lists.
 */
using System;
using System.Collections.Generic;

using MineVik.DataModel.Entities;

namespace MineVik.DataModel.SecureMessage
{
    public class EntityThreadInfo
    {
        /// <summary>
        /// A string here, while PhoneNumberPersonDto types its EntityTypeCode as the RecordTypeCode
        /// enum.
        /// </summary>
        public string EntityTypeCode { get; set; }
        public Guid? Id { get; set; }
        public string DisplayName { get; set; }
        public string Age { get; set; }
        public bool? IsSecureEnabled { get; set; }
        public bool? HasLoggedIn { get; set; }
        public Guid? LastPhoneId { get; set; }
        public List<PhoneNumberPersonDto> PhoneNumbers { get; set; } = new List<PhoneNumberPersonDto>();
        public List<SpecialtySelectionDto> SpecialtySelections { get; set; } = new List<SpecialtySelectionDto>();
        public List<NextAppointmentSelectionDto> NextAppointmentSelections { get; set; } = new List<NextAppointmentSelectionDto>();
    }

    public class NextAppointmentSelectionDto
    {
        public Guid? PatientId { get; set; }
        public int? SpecialtyId { get; set; }
        public Guid? AppointmentId { get; set; }
        public DateTime? NextDate { get; set; }
    }

    public class PhoneNumberPersonDto
    {
        /// <summary>
        /// Starts as RecordTypeCode.none (0) when no value is set.
        /// </summary>
        public RecordTypeCode EntityTypeCode { get; set; }
        public string PersonName { get; set; }
        public string PhoneNumber { get; set; }
        public string Note { get; set; }
        public Guid? PhoneId { get; set; }
        public string PhoneTypeDisplay { get; set; }
    }
}
