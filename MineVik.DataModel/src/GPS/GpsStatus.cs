/*
 * Status definition with seated flag, display color through ColorConverter, ordering index and
 * usability flag.
 */
using System;
using MineVik.DataModel.Schedule;
using Newtonsoft.Json;

namespace MineVik.DataModel.GPS
{
    public class GpsStatus
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public bool IsSeated { get; set; }

        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
        public int Index { get; set; }
        public bool CanUse { get; set; }
    }
}
