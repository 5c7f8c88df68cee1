/*
 * Validates strings as IPv4 addresses or host names and converts dotted IPv4 text to a 32-bit
 * number. ValidIpv4OrHostNameString passes a string that either the address check or the host-name
 * check accepts.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public static class IpAddressUtils
    {
        public static bool IsLegalAdapterIpv4Address(string ipAddrStr)
        {
            if (String.IsNullOrWhiteSpace(ipAddrStr))
            {
                return false;
            }
            // Requires exactly four dot-separated parts, so a short form such as "1.2" fails here
            // even though IPAddress.TryParse would accept it.
            if ((ipAddrStr.Split('.')).Length != 4)
            {
                return false;
            }

            IPAddress ipAddr;
            var isParsed = IPAddress.TryParse(ipAddrStr, out ipAddr);
            bool validValue = !Equals(ipAddr, IPAddress.Any) && !Equals(ipAddr, IPAddress.None);

            return isParsed && validValue;
        }

        public static bool ValidIpv4String(string ipAddrStr)
        {
            // IPAddress.TryParse also accepts IPv6 text.
            return ipAddrStr != null && IPAddress.TryParse(ipAddrStr, out var ipAddr);
        }

        public static bool ValidHostName(string hostName)
        {
            return hostName != null && Regex.IsMatch(hostName, @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$"); 
                
        }

        public static bool ValidIpv4OrHostNameString(string ipAddrStr)
        {
            return ValidIpv4String(ipAddrStr) || ValidHostName(ipAddrStr);
        }

        public static string GetValidatedIpString(string ipAddrStr, out bool parseResult)
        {
            IPAddress ipAddr = IPAddress.None;
            // A failed parse sets ipAddr to null, so the result falls back to the text of
            // IPAddress.None.
            parseResult =  ipAddrStr != null && IPAddress.TryParse(ipAddrStr, out ipAddr);
            return (ipAddr ?? IPAddress.None).ToString();
        }

        /// <summary>
        /// Converts an IP address in a string format to a hexadecimal form.
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public static uint IpAddressStrToHexWord(string ipStr)
        {
            try
            {
                uint ipHex = 0;
                var bytes = ipStr.Split('.');

                for (int i = bytes.Length - 1; i >= 0; i--)
                {
                    ipHex += Convert.ToUInt32(bytes[i]) % 256u * (uint)Math.Pow(256, 3 - i);
                }

                return ipHex;
            }
            catch
            {
                return 0;
            }
        }
    }
}
