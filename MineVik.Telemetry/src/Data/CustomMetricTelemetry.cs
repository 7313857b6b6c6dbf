namespace MineVik.Telemetry.Data
{
    /// <summary>
    /// This object is used to store event data that can be sent to a telemetry
    /// tool such as Application Insights.
    /// Fields
    ///		Name: (Required)(Reference name given to the event).
    ///		CustomProperties: (Optional)(Key-Value pair of additional properties to be captured with the event),
    /// </summary>
    public class CustomMetricTelemetry : TelemetryData
    {
        /// <summary>
        /// Metric value
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Many metrics, used in the aggregation mode, require the total number of individual samples.
        /// </summary>
        public int? ValueCount { get; set; }

        /// <summary>
        /// Used in the aggregation mode. The sum of all samples
        /// </summary>
        public double ValueSum { get; set; }

        /// <summary>
        /// Used in aggregation mode. Minimum value
        /// </summary>
        public double? ValueMin { get; set; }

        /// <summary>
        /// Used in aggregation mode. Maximum value
        /// </summary>
        public double? ValueMax { get; set; }

        /// <summary>
        /// Used in aggregation mode. Standard Deviation
        /// </summary>
        public double? ValueStDev { get; set; }
    }
}
