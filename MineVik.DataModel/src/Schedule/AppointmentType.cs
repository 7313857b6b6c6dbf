/*
 * Describes one kind of appointment: its code, description, length in minutes, and flags for exam,
 * emergency, start and debond. It has two colors, an integer BackColor and a Color that JSON reads
 * and writes through ColorConverter.
 */
using System;
using Newtonsoft.Json;
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
    public class AppointmentType : IAppointmentType
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public int BackColor { get; set; }
        public Guid Id { get; set; }
        public Guid? AppointmentClassId { get; set; }
        public int Minutes { get; set; }
        public bool IsNewPatientExam { get; set; }
        public bool IsEmergency { get; set; }
        public bool IsStart { get; set; }
        public bool IsDebond { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
    }
}
