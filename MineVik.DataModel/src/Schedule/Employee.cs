/*
 * A staff member with id, name and initials, plus colors for needs attention, immediate attention
 * and treating, each read and written in JSON through ColorConverter.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Schedule
{
    public class Employee
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Initials { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color NeedsAttentionColor { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color ImmediateAttentionColor { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color TreatingColor { get; set; }
    }
}
