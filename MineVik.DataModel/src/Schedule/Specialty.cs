/*
 * A specialty with an integer id, a code and a JSON-converted color.
 */
using Newtonsoft.Json;

namespace MineVik.DataModel.Schedule
{
    public class Specialty
    {
        public int Id { get; set; }
        public string Code { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
    }
}
