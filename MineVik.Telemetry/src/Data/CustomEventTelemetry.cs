namespace MineVik.Telemetry.Data
{
	/// <summary>
	/// This object is used to store event data that can be sent to a telemetry
	/// tool such as Application Insights.
	/// Fields
	///		Name: (Required)(Reference name given to the event).
	///		CustomProperties: (Optional)(Key-Value pair of additional properties to be captured with the event).
	/// </summary>
	public class CustomEventTelemetry : TelemetryData
	{
	}
}
