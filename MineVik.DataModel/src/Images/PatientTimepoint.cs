/*
 * Serializable record of one patient timepoint: a Guid identifier, a code, a description and an
 * optional date-time.
 */
namespace MineVik.DataModel.Images
{
    using System;
    using System.Runtime.Serialization;
    using MineVik.Utility;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [DataContract]
    public class PatientTimepoint
    {
        [JsonProperty("TpId")]
        public Guid TpId { get; set; }
        [JsonProperty("TpCode")]
        public string TpCode { get; set; }
        [JsonProperty("TpDescription")]
        public string TpDescription { get; set; }
        /// <summary>
        /// Nullable, so a timepoint can exist without any recorded date and time.
        /// </summary>
        [JsonProperty("TpDateTime")]
        public DateTime? TpDateTime { get; set; }
    }
}
