namespace MineVik.DataModel.MessagingServer
{
    /// <summary>
    /// Where the messaging server runs (JSON from /dapi/MessagingServerInfo); the app reads none
    /// of its fields.
    /// </summary>
    public class MessagingServerInfo
    {
    }
}
