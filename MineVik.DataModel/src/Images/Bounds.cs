using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MineVik.DataModel.Images
{
    /// <summary>
    /// Rectangle edges of a rendered ceph item; CephItem reads them from attributes.
    /// </summary>
    [DataContract]
    public class Bounds
    {
        [JsonProperty("Top")]
        public int Top { get; set; }

        [JsonProperty("Bottom")]
        public int Bottom { get; set; }

        [JsonProperty("Left")]
        public int Left { get; set; }

        [JsonProperty("Right")]
        public int Right { get; set; }
    }
}
