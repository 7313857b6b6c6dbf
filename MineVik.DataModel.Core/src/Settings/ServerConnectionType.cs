namespace MineVik.DataModel.Core.Settings
{
    /// <summary>
    /// How the app reaches its server.
    /// </summary>
    public enum ServerConnectionType
    {
        Direct,
        AzureServiceBus,
        SaS,
        Local,
        // Names Server and the data layer use: Standard is the direct session connection,
        // Cloud the Azure relay.
        Standard = Direct,
        Cloud = AzureServiceBus,
    }

    /// <summary>
    /// Image capture quality and size choices.
    /// </summary>
    public enum eImageCaptureQuality { Good,Better,Best, Low = Good, Medium = Better, High = Best }
    public enum eImageCaptureSize { Small, Medium, Large, Actual, ExtraSmall }

}
