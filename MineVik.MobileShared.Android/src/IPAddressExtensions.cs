using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace MineVik.MobileShared.Android
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// The mask of the network interface that holds the address; an address no interface
        /// holds gets a host mask (all bits set), so it is only in its own subnet.
        /// </summary>
        public static IPAddress GetSubnetMask(this IPAddress address)
        {
            var info = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(u => u.Address.Equals(address));
            int bits = address.GetAddressBytes().Length * 8;
            int prefix = info != null ? info.PrefixLength : bits;
            var mask = new byte[bits / 8];
            for (int i = 0; i < prefix && i < bits; i++)
                mask[i / 8] |= (byte)(0x80 >> (i % 8));
            return new IPAddress(mask);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            var bytes = address.GetAddressBytes();
            var mask = subnetMask.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] &= i < mask.Length ? mask[i] : (byte)0;
            return new IPAddress(bytes);
        }

        /// <summary>Addresses of different families are never in the same subnet.</summary>
        public static bool IsInSameSubnet(this IPAddress address, IPAddress other, IPAddress subnetMask)
        {
            if (address.AddressFamily != other.AddressFamily)
                return false;
            return address.GetNetworkAddress(subnetMask).Equals(other.GetNetworkAddress(subnetMask));
        }
    }
}
