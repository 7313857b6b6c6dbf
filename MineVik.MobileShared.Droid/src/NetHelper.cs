/*
 * Answers whether a server address shares a subnet with this device, and lists the device's
 * addresses with their masks. Both methods enumerate the addresses DNS resolves for the local host
 * name. They rely on IPAddress extension methods for mask lookup and subnet comparison. Progress
 * is written to the Android debug log under one tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;


namespace MineVik.MobileShared.Droid
{
    using System.Net.NetworkInformation;

    using Android.App;
    using Android.Content;
    using MineVik.MobileShared.Interfaces;

    using Xamarin.Forms;


public class NetHelper : INetHelper
    {
        /// <summary>
        /// The server string must be a valid IP address, or Parse throws. An explicit mask string,
        /// when given, is applied to every local address; otherwise each address uses its own mask
        /// from GetSubnetMask. The first matching address returns true, and no addresses or no
        /// match returns false.
        /// </summary>
        public  bool IsInSameSubnet(string serverIpRaw, string subnetMaskStr = null)
        {
            var serverIp = IPAddress.Parse(serverIpRaw);

            Android.Util.Log.Debug("DIRECTCONNECTWEBAPI", "ServerIP: " + serverIpRaw);

            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (null != addresses && addresses.Count() > 0)
            {
                foreach (var networkInterface in addresses)
                {
                    IPAddress subnetMask = null;
                    if (string.IsNullOrEmpty(subnetMaskStr))
                    {
                        subnetMask = networkInterface.GetSubnetMask();
                    }
                    else
                    {
                        subnetMask = IPAddress.Parse(subnetMaskStr);
                    }

                    Android.Util.Log.Debug("DIRECTCONNECTWEBAPI", "Compare to Client: " + networkInterface.GetNetworkAddress(subnetMask));
                    Android.Util.Log.Debug("DIRECTCONNECTWEBAPI", "Using subnet mask: " + subnetMask);
                        
                    if (serverIp.IsInSameSubnet(networkInterface, subnetMask))
                    {
                        Android.Util.Log.Debug("DIRECTCONNECTWEBAPI", "Success");
                        return true;
                    }
                }
            }

            Android.Util.Log.Debug("DIRECTCONNECTWEBAPI", "Failed all comparisons");
            return false;
        }

        public List<string> ListOfClientIps()
        { 
            var results = new List<string>();
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (null != addresses && addresses.Count() > 0)
            {
                foreach (var networkInterface in addresses)
                {
                    // Each entry has the form "address : mask", one per resolved local address. An
                    // empty list means DNS returned no addresses.
                    results.Add(networkInterface + " : " + networkInterface.GetSubnetMask());
                }
            }
            return results;
        }
    }
}
