using System;

namespace MineVik.DataModel.Licensing
{
    /// <summary>
    /// A capture licence session (JSON): held by SessionId until ExpirationDate, then renewed or
    /// released.
    /// </summary>
    public class Session
    {
        public string SessionId { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}
