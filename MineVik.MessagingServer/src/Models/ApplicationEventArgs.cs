/*
 * Wraps one ApplicationEventMessage, readable only after construction, for passing to event
 * handlers.
 */
namespace MineVik.MessagingServer.Models
{
    public class ApplicationEventArgs
    {
        private ApplicationEventMessage _message;
        public ApplicationEventMessage Message
        {
            get { return _message; }
        }

        public ApplicationEventArgs(ApplicationEventMessage msg)
        { _message = msg; }
    }
}
