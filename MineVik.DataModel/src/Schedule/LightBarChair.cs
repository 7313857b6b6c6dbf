/*
 * Ties a chair to its current appointment, light-bar status, color, priority number and time,
 * flash flag, and its assistant and provider employees. Color goes through ColorConverter in JSON.
 */
using Newtonsoft.Json;
using System;

namespace MineVik.DataModel.Schedule
{
    public class LightBarChair
    {
        public Chair Chair { get; set; }
        public ChairAppointment Appointment { get; set; }
        public LightBarStatus Status { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
        public int PriorityNumber { get; set; }
        public DateTime PriorityDateTime { get; set; }
        public bool Flash { get; set; }
        public Employee Assistant { get; set; }
        public Employee Provider { get; set; }
    }
}
