/*
 * Checks whether a server address shares a subnet with any of this device's own addresses, which
 * are found by resolving the device's host name through DNS. It can also list those addresses with
 * their masks. Each address is tested with the given mask, or, when none is given, with the mask
 * GetSubnetMask reports for it. Every comparison is written to the Android debug log.
 */
using Android.Util;
using MineVik.MobileShared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.NetHelper))]
namespace MineVik.MobileShared.Android
{
    public class NetHelper : INetHelper
    {
        public bool IsInSameSubnet(string serverIpRaw) => IsInSameSubnet(serverIpRaw, null);

        /// <summary>
        /// Returns true at the first client address that matches. It returns false when none match
        /// or DNS gives no addresses. IPAddress.Parse throws on a malformed server address or mask
        /// string.
        /// </summary>
        public bool IsInSameSubnet(string serverIpRaw, string subnetMaskStr = null)
        {
            var serverIp = IPAddress.Parse(serverIpRaw);
            Log.Debug("DIRECTCONNECTWEBAPI", "ServerIP: " + serverIpRaw);  
            
            var clientIps = Dns.GetHostAddresses(Dns.GetHostName());

            if (clientIps != null && clientIps.Count() > 0)
            {
                foreach (var ip in clientIps)
                {
                    IPAddress subnet;
                    if(String.IsNullOrEmpty(subnetMaskStr))
                    {
                        subnet = ip.GetSubnetMask();
                    } else
                    {
                        subnet = IPAddress.Parse(subnetMaskStr);
                    }

                    Log.Debug("DIRECTCONNECTWEBAPI", "Compare to Client: " + ip.GetNetworkAddress(subnet));
                    Log.Debug("DIRECTCONNECTWEBAPI", "Using subnet mask: " + subnet);
                    if (serverIp.IsInSameSubnet(ip, subnet))
                    {
                        Log.Debug("DIRECTCONNECTWEBAPI", "Success");
                        return true;
                    }
                }
            }
            Log.Debug("DIRECTCONNECTWEBAPI", "Failed all comparisons");
            return false;
        }

        /// <summary>
        /// Each entry reads address, space, colon, space, mask, one per resolved address. An empty
        /// list means DNS returned no addresses.
        /// </summary>
        public List<string> ListOfClientIps()
        {
            var trace = new List<string>();
            var clientIps = Dns.GetHostAddresses(Dns.GetHostName());

            if (clientIps != null && clientIps.Count() > 0)
            {
                foreach (var ip in clientIps)
                {
                    trace.Add(ip + " : " + ip.GetSubnetMask());
                }
            }
            return trace;
        }
    }
}
