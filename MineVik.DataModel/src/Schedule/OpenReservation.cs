/*
 * An open slot in the schedule: date, start and end times, minutes, chair, location, a template
 * name with back and fore colors, and an optional provider and patient team. Each color is read
 * and written in JSON through ColorConverter. Location is kept both as a name and as an optional
 * Guid.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Schedule
{
    public class OpenReservation
    {
        public DateTime Date { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime {get; set; }
        public int Minutes {get; set; }
        public Guid ChairId { get; set; }
        public string Location { get; set; }
        public Guid? LocationId { get; set; }
        public string TemplateName { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color TemplateBackColor { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color TemplateForeColor { get; set; }
        public Guid? ProviderId { get; set; }
        public string ProviderName { get; set; }
        public Guid? PatientTeamId { get; set; }
        public string PatientTeamName { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color PatientTeamBackColor { get; set; }
    }
}
