/*
 * A named light-bar status with an id, a JSON-converted color, a priority flag and a color option.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Schedule
{
    public class LightBarStatus
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
        public bool Priority { get; set; }
        public StatusColorOptions ColorOption { get; set; }
    }
}
