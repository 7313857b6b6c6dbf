/*
 * Log event kinds; each value follows declaration order, from Information at 0.
 */
namespace MineVik.DataModel.Logging
{
    public enum EventType
    {
        Information,
        Debug,
        Warning,
        Exception,
        WebApiRequest,
        WebApiResponse,
        WcfRequest,
        WcfResponse,
        Auth
    }
}
