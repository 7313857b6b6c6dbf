/*
 * One specialty row for a patient, holding status, provider, recall date and location. Each ID and
 * the date may be null. Display names and colors are plain strings.
 */
using System;

namespace MineVik.DataModel.SecureMessage
{
    public class SpecialtySelectionDto
    {
        public string DisplayName { get; set; }
        public int? SpecialtyId { get; set; }

        public Guid? PatientId { get; set; }
        public Guid? StatusId { get; set; }
        public Guid? ProviderId { get; set; }
        public string ProviderName { get; set; }
        public DateTime? RecallDate { get; set; }
        public Guid? LocationId { get; set; }
        public string LocationName { get; set; }

        public string StatusName { get; set; }
        /// <summary>
        /// Colors stay as strings here, where GPS types use a Color with ColorConverter.
        /// </summary>
        public string StatusColorForeground { get; set; }
        public string StatusColorBackground { get; set; }
        public string SpecialtyColorForeground { get; set; }
        public string SpecialtyColorBackground { get; set; }
    }
}
