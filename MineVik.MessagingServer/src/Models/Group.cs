/*
 * Pairs a message type string with a group key, both freely settable.
 */
namespace MineVik.MessagingServer.Models
{
    internal class Group
    {
        public string MessageType { get; set; }
        public string GroupKey { get; set; }
    }
}
