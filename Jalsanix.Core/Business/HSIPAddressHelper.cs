/*
 * Tells whether a text is a literal IPv4 address in dotted form (four parts) or an IPv6 address,
 * as opposed to a host name.
 */
using System.Net;
using System.Net.Sockets;

namespace Jalsanix.Core.Business
{
    public static class HSIPAddressHelper
    {
        public static bool IsValidIPAddress(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !IPAddress.TryParse(text, out IPAddress address))
                return false;

            // IPAddress.TryParse also takes shortened forms such as "10" or "1.2"; only a full
            // dotted quad counts as an IPv4 address.
            return address.AddressFamily == AddressFamily.InterNetworkV6 || text.Split('.').Length == 4;
        }
    }
}
