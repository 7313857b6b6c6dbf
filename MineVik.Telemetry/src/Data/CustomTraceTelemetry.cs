namespace MineVik.Telemetry.Data
{
    /// <summary>
    /// This object is used to store event data that can be sent to a telemetry
    /// tool such as Application Insights.
    /// Fields
    ///		Name: (Required)(Reference name given to the event).
    ///		CustomProperties: (Optional)(Key-Value pair of additional properties to be captured with the event),
    ///     Message: (Required)
    ///     SeverityLevel: (Optional) 
    /// </summary>
    public class CustomTraceTelemetry : TelemetryData
    {
        public string Message { get; set; }
        /// <summary>
        /// Optional. When it is null, the payload carries an empty severityLevel.
        /// </summary>
        public MessageSeverityLevel? SeverityLevel { get; set; }
    }

    /// <summary>
    /// Sent by name rather than by number, because the value is converted with ToString.
    /// </summary>
    public enum MessageSeverityLevel
    {
        Verbose = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4
    }
}
