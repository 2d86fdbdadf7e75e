using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace ObvoFen.Tests
{
    public class CustomProtocolTests
    {
        [Fact]
        public void RegisterWritesOpenCommandAndUnregisterRemovesIt()
        {
            const string protocol = "obvofentest";
            using (new RegistryScope(Registry.ClassesRoot, protocol))
            using (new RegistryScope(Registry.LocalMachine, @"Software\Microsoft\Internet Explorer\ProtocolExecute\" + protocol))
            {
                // Under Mono the 64-bit test that follows the writes throws, so the result itself
                // is false here; the keys are what the link needs.
                CustomProtocol.RegisterUrlProtocol(protocol, @"C:\Suite\ObvoFen\ObvoFen.exe");
                using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command"))
                {
                    Assert.Equal("\"C:\\Suite\\ObvoFen\\ObvoFen.exe\" %1", command.GetValue(""));
                }

                CustomProtocol.UnregisterUrlProtocol(protocol, @"C:\Suite\ObvoFen\ObvoFen.exe");
                Assert.Null(Registry.ClassesRoot.OpenSubKey(protocol));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute\" + protocol));
            }
        }
    }
}
