/*
 * Signature for handlers that receive an ApplicationEventArgs wrapping one message.
 */
namespace MineVik.MessagingServer.Models
{
    public delegate void ApplicationEventMessageReceivedHandler(object sender, ApplicationEventArgs e);
}
