/*
 * Checks HSPortTester.TestConnection for three cases: an open port, a closed port and an
 * unresolvable host. Each case asserts the returned flag, the resolved address and the error
 * message. Listeners bind to port 0 so the operating system picks a free loopback port.
 */
using System.Net;
using System.Net.Sockets;
using SQLPro.Core.Business;
using Xunit;

namespace SQLPro.Tests.Screens
{
    // The connection screen marks each saved connection by what HSPortTester finds on its port.
    public class PortTesterTests
    {
        [Fact]
        public void OpenLoopbackPortIsReportedOpenWithItsAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The port the system assigned is read back from the listener's endpoint.
                uint port = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
                string ipAddress = null, errorMessage = null;

                Assert.True(new HSPortTester("127.0.0.1", port).TestConnection(ref ipAddress, ref errorMessage));
                Assert.Equal("127.0.0.1", ipAddress);
                // A successful test leaves errorMessage null.
                Assert.Null(errorMessage);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ClosedLoopbackPortIsReportedClosedWithTheAddressAndAnError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            uint port = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener right away leaves a port that was just free and now has
            // nothing listening on it.
            listener.Stop();

            string ipAddress = null, errorMessage = null;

            Assert.False(new HSPortTester("127.0.0.1", port).TestConnection(ref ipAddress, ref errorMessage));
            // An address but no open port is what the screen shows as a port timeout.
            Assert.Equal("127.0.0.1", ipAddress);
            Assert.False(string.IsNullOrEmpty(errorMessage));
        }

        [Fact]
        public void UnknownHostIsReportedAsNotResolvedWithoutAnAddress()
        {
            string ipAddress = null, errorMessage = null;

            // The .invalid top-level domain is reserved and never resolves, so this host name
            // always fails the lookup.
            Assert.False(new HSPortTester("no-such-host.invalid", 5432).TestConnection(ref ipAddress, ref errorMessage));
            // When the name does not resolve, no address is reported, unlike the closed-port case.
            Assert.Null(ipAddress);
            Assert.StartsWith("Failed to resolve host", errorMessage);
        }
    }
}
