/*
 * Tests CustomProtocol's registry work for the app's link scheme against the real machine-wide
 * hives. Each key the tests touch is wrapped in a RegistryScope, which deletes what it created on
 * dispose, so the tests need write rights to both hives.
 */
using System.Reflection;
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
            // One scope covers the scheme's class key and one its ProtocolExecute key; they are
            // disposed in reverse order.
            using (new RegistryScope(Registry.ClassesRoot, protocol))
            using (new RegistryScope(Registry.LocalMachine, @"Software\Microsoft\Internet Explorer\ProtocolExecute\" + protocol))
            {
                // Under Mono the 64-bit test that follows the writes throws, so the result itself
                // is false here; the keys are what the link needs.
                CustomProtocol.RegisterUrlProtocol(protocol, @"C:\Suite\ObvoFen\ObvoFen.exe");
                using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command"))
                {
                    // The quoted program path followed by %1 hands the whole link to the app as
                    // one argument.
                    Assert.Equal("\"C:\\Suite\\ObvoFen\\ObvoFen.exe\" %1", command.GetValue(""));
                }

                CustomProtocol.UnregisterUrlProtocol(protocol, @"C:\Suite\ObvoFen\ObvoFen.exe");
                // Unregistering removes both the class key tree and the ProtocolExecute key.
                Assert.Null(Registry.ClassesRoot.OpenSubKey(protocol));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute\" + protocol));
            }
        }

        [Fact]
        public void ElevationKeyIsAddedAndRemovedForThisAppAloneBesideOtherPrograms()
        {
            // Under Mono the 64-bit test stops registration before this step, so it is called
            // directly.
            const string policy = @"Software\ObvoFenTest\ElevationPolicy";
            // The method is private and static, so it is found by reflection. Its arguments are
            // the policy path, the program path and a flag that adds the key when true and removes
            // it when false.
            MethodInfo addOrRemove = typeof(CustomProtocol).GetMethod("AddOrRemoveSecurityWarningKey", BindingFlags.Static | BindingFlags.NonPublic);
            // A key for another program under a fixed GUID shows that removal picks this app's key
            // by its program and leaves others in place.
            using (RegistryScope other = new RegistryScope(Registry.LocalMachine, policy + @"\{0f1e2d3c-0000-4000-8000-000000000001}"))
            {
                other.Key.SetValue("AppName", "Other.exe");

                // Removing when this app has no key leaves the other program's key as the only
                // subkey.
                addOrRemove.Invoke(null, new object[] { policy, @"C:\Suite\ObvoFen\ObvoFen.exe", false });
                Assert.Single(Registry.LocalMachine.OpenSubKey(policy).GetSubKeyNames());

                addOrRemove.Invoke(null, new object[] { policy, @"C:\Suite\ObvoFen\ObvoFen.exe", true });
                Assert.Equal(2, Registry.LocalMachine.OpenSubKey(policy).GetSubKeyNames().Length);

                addOrRemove.Invoke(null, new object[] { policy, @"C:\Suite\ObvoFen\ObvoFen.exe", false });
                string[] left = Registry.LocalMachine.OpenSubKey(policy).GetSubKeyNames();
                // After adding and removing again, the remaining subkey is still the other
                // program's GUID.
                Assert.Equal("{0f1e2d3c-0000-4000-8000-000000000001}", Assert.Single(left));
            }
        }
    }
}
