using System;

namespace MineVik.Telemetry.Data
{
    /// <summary>
    /// This object is used to store event data that can be sent to a telemetry
    /// tool such as Application Insights.
    /// Fields
    ///		Name: (Required)(Reference name given to the screen).
    ///		CustomProperties: (Optional)(Key-Value pair of additional properties to be captured with the event),
    ///     ResourceLocation: (Optional)(Url for this event)
    ///     LoadTime: (Required)
    /// </summary>
    public class ScreenViewTelemetry : TelemetryData
    {
        /// <summary>
        /// A well-formed URI is sent as url. Otherwise the text is sent as a property.
        /// </summary>
        public string ResourceLocation { get; set; }
        /// <summary>
        /// Sent as duration. If it is never set, TimeSpan.Zero is sent.
        /// </summary>
        public TimeSpan LoadTime { get; set; }
    }
}
