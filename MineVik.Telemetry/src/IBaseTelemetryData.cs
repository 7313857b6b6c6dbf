namespace MineVik.Telemetry
{
    /// <summary>
    /// Marks a telemetry body class that can be attached as data.baseData.
    /// </summary>
    public interface IBaseTelemetryData
    {
    }
}
