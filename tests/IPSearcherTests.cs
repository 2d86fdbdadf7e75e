/*
 * Tests IPSearcher's matching of a printer port to a device container, and its trimming of
 * addresses read from the registry.
 */
using System.Reflection;
using Microsoft.Win32;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class IPSearcherTests
    {
        [Fact]
        public void MatchesPortNamedInTheDeviceContainer()
        {
            const string uuid = "a1b2c3d4-0000-1111-2222-333344445555";
            // The container's key path holds the same uuid twice, each time in braces.
            string container = @"SYSTEM\CurrentControlSet\Control\DeviceContainers\{" + uuid + @"}\BaseContainers\{" + uuid + "}";
            using (RegistryScope scope = new RegistryScope(Registry.LocalMachine, container))
            {
                // Only the value's name is checked, so empty binary data is enough.
                scope.Key.SetValue("WSD-5c1e9a4b-0001", new byte[0], RegistryValueKind.Binary);
                IPSearcher searcher = new IPSearcher();

                Assert.True(searcher.MatchPrinterPortAndUUID("WSD-5c1e9a4b-0001", uuid));
                Assert.False(searcher.MatchPrinterPortAndUUID("WSD-77770000-0002", uuid));
            }
        }

        /// <summary>
        /// The scheme, port and path are dropped from a link; in a comma-joined pair only the first
        /// address is kept.
        /// </summary>
        [Theory]
        [InlineData("http://192.168.1.20:3910/WebServices/Device", "192.168.1.20")]
        [InlineData("192.168.1.20,fe80::1c2d:3e4f:5a6b:7c8d", "192.168.1.20")]
        public void ClearsSchemePortAndSecondAddressFromTheRegistryValue(string value, string address)
        {
            // The method changes its argument in place, so the cleaned value is read back from the
            // same array after Invoke.
            object[] arguments = { value };
            typeof(IPSearcher).GetMethod("ClearIPAddress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new IPSearcher(), arguments);

            Assert.Equal(address, arguments[0]);
        }
    }
}
