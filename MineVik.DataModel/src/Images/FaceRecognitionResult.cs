/*
 * Face recognition match from JSON; absent ids deserialize as null.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Images
{
    public class FaceRecognitionResult
    {
        [JsonProperty("PatName")]
        public string PatName { get; set; }

        [JsonProperty("AppointmentId")]
        public Guid? AppointmentId { get; set; }

        [JsonProperty("PatId")]
        public Guid? PatId { get; set; }

    }
}
