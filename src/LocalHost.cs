using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Local host related utility functions.
    /// </summary>
    public static class LocalHost
    {
        /// <summary>
        /// Returned when no adapter yields a 12-character address.
        /// </summary>
        public const string DefaultMacAddrString = "00bad0add000";

        /// <summary>
        /// Get the mac address of the first available network device that is not a loopback.
        /// </summary>
        /// <returns></returns>
        public static string GetFirstHardwareMacAddress()
        {
            // Takes the first non-loopback adapter in enumeration order, whether it is up or not.
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (nic != null)
            {
                var mac = nic.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString gives uppercase hex without separators, so a 6-byte
                // address has 12 characters. Empty or longer addresses fall back to the default.
                if (mac.Length == 12)
                {
                    return mac;
                }
            }

            return DefaultMacAddrString;
        }

        /// <summary>
        /// Gets all operational network interfaces that are not a loopback.
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.IEnumerable<NetworkInterface> GetAllNonLoopbackInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Determines whether the supplied MAC address is local (i.e. the MAC address of this device).
        /// </summary>
        /// <param name="macAddrStr"></param>
        /// <returns></returns>
        public static bool MacAddressIsLocal(string macAddrStr)
        {
            // The match is an exact string comparison against that same format, so macAddrStr must
            // be uppercase hex with no separators. Loopback and down adapters are included.
            return NetworkInterface.GetAllNetworkInterfaces().Where(n=>n.GetPhysicalAddress().ToString()==macAddrStr).Any();
        }
    }
}
