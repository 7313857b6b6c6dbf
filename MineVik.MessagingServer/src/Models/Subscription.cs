/*
 * Identifies a subscription by its numeric type and Id, so Ping with "abc" gives the key "32|abc".
 */
using System;

namespace MineVik.MessagingServer.Models
{
    internal class Subscription
    {
        public MessageType Type { get; set; }
        public string Id { get; set; }
        public string Key { get { return ((int)Type).ToString() + "|" + Id; } }
    }
}
