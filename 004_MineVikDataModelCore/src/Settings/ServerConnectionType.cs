namespace MineVik.DataModel.Core.Settings
{
    /// <summary>
    /// How the app reaches its server.
    /// </summary>
    public enum ServerConnectionType
    {
        Direct,
        AzureServiceBus,
    }

    /// <summary>
    /// Image capture quality and size choices.
    /// </summary>
    public enum eImageCaptureQuality { Good,Better,Best }
    public enum eImageCaptureSize { Small, Medium, Large, Actual }

}
