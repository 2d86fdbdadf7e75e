/*
 * Probes a local address where nothing listens and expects no printer.
 */
using System.Net;
using System.Net.Sockets;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class EmbeddedPrinterServiceTests
    {
        [Fact]
        public void ProbingAnAddressWithNoPrinterGivesNullAndLeavesSsl3Disallowed()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves that port
            // closed.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string location = "127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

            Assert.Null(EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(location));
            // The probe must not leave SSL 3 among the process's allowed protocols.
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        }
    }
}
