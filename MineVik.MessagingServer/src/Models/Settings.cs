using System;

namespace MineVik.MessagingServer.Models
{
    /// <summary>
    /// Settings and Configuration Class
    /// Exists in selfhost to configure the address/port combinations available
    /// </summary>
    public static class Settings
    {
        /// <summary>Messaging Server Timeout</summary>
        public static int Timeout { get; set; } = 5000;
        /// <summary>Messaging Server Port</summary>
        public static int Port { get; set; } = 5023;
        /// <summary>Messaging Server URI Scheme (http or https)</summary>
        public static string UriScheme { get; set; } = Uri.UriSchemeHttps;
        /// <summary>Messaging Server IP Address</summary>
        public static string Address { get; set; } = "localhost";
        /// <summary>Concatenated Messaging Server URI</summary>
        public static string MessagingServerUri { get { return $"{UriScheme}://{Address}:{Port}/"; } }
        /// <summary>Concatenated Messaging Server Certificate URI</summary>
        public static string MessagingServerCertUri { get { return $"{UriScheme}://*:{Port}/"; } }
    }
}
