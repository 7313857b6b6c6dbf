/*
 * Base for the caller-side telemetry records, and the enum that picks which Process path sends
 * each record.
 */
using System;
using System.Collections.Generic;

namespace MineVik.Telemetry.Data
{
    public class TelemetryData
    {
        public string Name { get; set; }

        public IDictionary<string, string> CustomProperties { get; set; } = new Dictionary<string, string>();
    }

    public enum TelemetryDataType
    {
        ScreenView = 0,
        CustomEvent = 1,
        CustomMetric = 2,
        Exception = 3,
        Trace = 4,
    }


}
