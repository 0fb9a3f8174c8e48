/*
 * Tells whether a server answers on a TCP port: resolves the host, then opens (and closes) a TCP
 * connection to each of its addresses in turn until one accepts.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace SQLPro.Core.Business
{
    public class HSPortTester
    {
        private const int ConnectTimeoutMilliseconds = 5000;

        private readonly string host;

        public uint Port { get; private set; }

        public HSPortTester(string host, uint port)
        {
            this.host = host;
            this.Port = port;
        }

        /// <summary>
        /// True when a connection to the port was accepted. ipAddress receives the last address
        /// tried; errorMessage tells why no address accepted (starting with "Failed to resolve
        /// host" when the name has no address).
        /// </summary>
        public bool TestConnection(ref string ipAddress, ref string errorMessage)
        {
            IPAddress[] addresses;

            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Failed to resolve host {0}. {1}", host, ex.Message);
                return false;
            }

            if (0 == addresses.Length)
            {
                errorMessage = string.Format("Failed to resolve host {0}.", host);
                return false;
            }

            foreach (var address in addresses)
            {
                ipAddress = address.ToString();

                try
                {
                    using (var client = new TcpClient(address.AddressFamily))
                    {
                        if (client.ConnectAsync(address, (int)Port).Wait(ConnectTimeoutMilliseconds))
                        {
                            errorMessage = null;
                            return true;
                        }

                        errorMessage = string.Format("Timed out connecting to {0} on port {1}.", ipAddress, Port);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = (ex as AggregateException)?.InnerException?.Message ?? ex.Message;
                }
            }

            return false;
        }
    }
}
