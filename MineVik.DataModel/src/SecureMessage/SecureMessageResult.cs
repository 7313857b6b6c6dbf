/*
 * Wraps a success flag and one SecureMessageBase message.
 */
namespace MineVik.DataModel.SecureMessage
{
    public class SecureMessageResult
    {
        public bool Success { get; set; }
        public SecureMessageBase Message { get; set; }
    }
}
