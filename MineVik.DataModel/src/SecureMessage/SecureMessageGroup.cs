using System;

namespace MineVik.DataModel.SecureMessage
{
    /// <summary>
    /// A secure message inbox group as the server lists it; Index is its place in the side menu.
    /// </summary>
    public class SecureMessageGroup
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public int UnreadCount { get; set; }
    }
}
