/*
 * Finds a networked printer's address and turns it into a PrinterDevice, either for one Windows
 * printer described by WMI or by probing every neighbour that "arp -a" lists. For a WMI printer,
 * GetPrinterDeviceFromRegistry tries registry sources under HKEY_LOCAL_MACHINE in a fixed order,
 * reduces the first non-empty value to a bare IPv4 address (resolving host names through DNS) and
 * passes it to EmbeddedPrinterService. The ARP path parses the command output into IPInfo rows and
 * queries them in parallel batches until a device with the wanted serial appears. Most helpers
 * catch their own exceptions and report failure through null, false or an unchanged value.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObvoFen.Models
{
    /// <summary>
    /// Class to search printer's IP Address
    /// </summary>
    public class IPSearcher
    {
        /// <summary>
        /// Registry Constants needed to search IP Address of the printer
        /// Key -> Location of the Printer with its unique identifier
        /// Property -> Printer's unique identifier will be used in seraching Printer's serial number
        /// </summary>
        private const string printerUUIDRegkey = @"System\CurrentControlSet\Control\Print\Monitors\WSD Port\Ports\";
        /// <summary>
        /// WSD device key whose "LocationInformation" value is read by MatchDeviceByDAFWSDProvider;
        /// the brace-less printer UUID is appended directly after the trailing "urn:UUID:".
        /// </summary>
        private const string locationInformationRegkey = @"System\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:UUID:";
        /// <summary>
        /// Device migration copy of the same provider, read by
        /// MatchDeviceByAlternativeDAFWSDProvider through its "LocationInfo" value.
        /// </summary>
        private const string DAFWSDProvider = @"SYSTEM\Setup\Upgrade\Pnp\CurrentControlSet\Control\DeviceMigration\Devices\SWD\DAFWSDProvider\urn:uuid:";
        /// <summary>
        /// Parent of the print enumeration devices; MatchDeviceByPrintEnum walks its subkeys and
        /// compares each "ContainerID" with the printer UUID.
        /// </summary>
        private const string PRINTENUM = @"SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\";
        /// <summary>
        /// Container keys are named by a braced GUID and hold BaseContainers\&lt;same name&gt;,
        /// whose value names are searched for the port name by GetPrinterUUID and
        /// MatchPrinterPortAndUUID.
        /// </summary>
        private const string DeviceContainersKey = @"SYSTEM\CurrentControlSet\Control\DeviceContainers\";

        /// <summary>
        /// Constructor
        /// </summary>
        public IPSearcher() { }

        /// <summary>
        /// Method to identify the windows printer attached to PC and find the printer's IP Address.
        /// </summary>
        /// <param name="windowsPrinter">Printer to be matched</param>
        /// <returns></returns>
        public PrinterDevice GetPrinterDeviceFromRegistry(ManagementBaseObject windowsPrinter)
        {
            ///Location of the printer's IP Address in Windows registry
            string printerRegkey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\%PRINTER_NAME%\PrinterDriverData";

            ///Location of the printer's connectivity details in Windows registry
            string portRegkey = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\%PORT_NAME%";

            ///Printer object
            PrinterDevice printerDevice = null;

            try
            {
                //Registry Constants
                const string printerIPAddress = "HPEWSIPAddress";
                // Value names tried on the Standard TCP/IP port key: IPAddress first, then
                // HostName, which may hold a name that is resolved through DNS further down.
                const string ipAddress = "IPAddress";
                const string hostName = "HostName";

                //Get Details of windows printer
                string printerName = windowsPrinter["Name"]?.ToString();
                string printerPortName = windowsPrinter["PortName"]?.ToString();
                // The casts expect WMI to return these properties as booleans or null; a value of
                // another type throws, and the catch below makes the method return null.
                bool? workOffline = (bool?)windowsPrinter["WorkOffline"];
                bool? isDefault = (bool?)windowsPrinter["Default"];

                //Update registry location of the printer
                printerRegkey = printerRegkey.Replace("%PRINTER_NAME%", printerName);
                // If PortName is null, String.Replace with a null replacement removes the
                // placeholder, leaving a path to the Ports key itself.
                portRegkey = portRegkey.Replace("%PORT_NAME%", printerPortName);

                //Hold the Location of the Printer
                string printerIPEntry = null;

                //Get the IP using Printer's Name
                if (GetIPFromPortConnection(printerRegkey, printerIPAddress, out printerIPEntry) ||
                    GetIPFromPortConnection(portRegkey, ipAddress, out printerIPEntry) ||
                    GetIPFromPortConnection(portRegkey, hostName, out printerIPEntry) ||
                    MatchDeviceByDAFWSDProvider(printerPortName, out printerIPEntry) ||
                    MatchDeviceByAlternativeDAFWSDProvider(printerPortName, out printerIPEntry) ||
                    MatchDeviceByPrintEnum(printerPortName, out printerIPEntry) && printerIPEntry != null)
                {
                    // The sources are tried in order and || stops at the first that reports a
                    // non-empty value. Each attempt reassigns printerIPEntry through its out
                    // parameter, so the value here comes from the last source tried. The trailing
                    // && binds only to the print-enumeration attempt. The value is then stripped
                    // of scheme, any second entry and port.
                    ClearIPAddress(ref printerIPEntry);

                    // Anything that does not split into four dot-separated parts, such as a bare
                    // host name "printer-a" (one part), is passed to DNS; a value that already has
                    // four parts is used as it is.
                    if (printerIPEntry.Split('.').Length != 4)
                    {
                        ConvertToIPv4(ref printerIPEntry);
                    }

                    // A null result means no device answered at the address, and the method then
                    // returns null.
                    printerDevice = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(printerIPEntry);

                    if (printerDevice != null)
                    {
                        // WMI may report Default as null, which is stored as false, while
                        // WorkOffline keeps its null.
                        printerDevice.IsDefault = isDefault ?? false;
                        printerDevice.WorkOffline = workOffline;
                        // Location holds the cleaned address, not the raw registry value.
                        printerDevice.Location = printerIPEntry;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetPrinterDeviceFromRegistry(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            // Null when no source gave an address, the service returned nothing, or any step
            // threw.
            return printerDevice;
        }

        /// <summary>
        /// Method to fetch printers from ARP and try to extract printers with required serial number
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public PrinterDevice[] GetPrinterDeviceFromARP(string serialNumber)
        {
            // Stays null if GetIPs finds no rows or throws, and the method then returns an empty
            // array.
            ConcurrentBag<PrinterDevice> printerDevices = null;

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("", DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Trying to get the IP Addresses using ARP - Starting", DebugLog.IndentType.None);
                }

                // GetIPs rethrows parse or process errors wrapped in an Exception, which the outer
                // catch logs.
                List<IPInfo> printerIPAddresses = GetIPs();
                if (printerIPAddresses.Count > 0)
                {
                    int startIndex = 0;
                    // Batches hold at most 25 addresses. Example with 60 rows: ranges 0–24 and
                    // 25–49 use count 25. At startIndex 50, 75 > 60 drops count to 10 for 50–59.
                    // At startIndex 60, count becomes 0, GetRange returns an empty list and the
                    // loop ends.
                    int count = printerIPAddresses.Count > 25 ? 25 : printerIPAddresses.Count;
                    // A ConcurrentBag, because every task of a batch adds to it from its own
                    // thread.
                    printerDevices = new ConcurrentBag<PrinterDevice>();

                    List<IPInfo> addresses = printerIPAddresses.GetRange(startIndex, count);

                    while (addresses != null && addresses.Count > 0)
                    {
                        List<Task> tasks = new List<Task>();

                        foreach (IPInfo entry in addresses)
                        {
                            // The lambda captures the loop variable entry; foreach gives each
                            // iteration its own variable, so every task probes its own address.
                            Action ipAddressTask = () =>
                            {
                                PrinterDevice printerDevice = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(entry.IPAddress);

                                if (printerDevice != null)
                                {
                                    printerDevices.Add(printerDevice);
                                }
                            };

                            // Tasks are created unstarted and all started after the loop, so a
                            // whole batch is built before any probe runs.
                            tasks.Add(new Task(ipAddressTask));
                        }

                        tasks.ForEach(task =>
                        {
                            task.Start();
                        });

                        // Blocks until every probe of the batch ends. If any probe throws, WaitAll
                        // throws an AggregateException and the outer catch ends the search,
                        // keeping the devices already added.
                        Task.WaitAll(tasks.ToArray());

                        // The check covers devices from all batches so far. Contains is a
                        // substring test, so a shorter serial given by the caller matches any full
                        // serial that contains it.
                        if (printerDevices.ToList().Find(printer => printer.FullSerialNumber.Contains(serialNumber)) != null)
                        {
                            break;
                        }

                        startIndex += count;
                        
                        // Shrinks the last batch to the rows left.
                        if (startIndex + count > printerIPAddresses.Count)
                        {
                            count = printerIPAddresses.Count - startIndex;
                        }

                        try
                        {
                            // Clearing first means a GetRange failure leaves addresses null and
                            // ends the loop, instead of repeating the previous batch.
                            addresses = null;
                            addresses = printerIPAddresses.GetRange(startIndex, count);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetPrinterDeviceFromARP(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Trying to get the IP Addresses using ARP - Ending", DebugLog.IndentType.None);
                DebugLog.LogDebugMessage("", DebugLog.IndentType.None);
            }

            // Returns every device found, not only the one with the matching serial; ConcurrentBag
            // defines no order.
            return printerDevices?.ToArray() ?? new PrinterDevice[0];
        }

        /// <summary>
        /// Method to match printer port name and UUID
        /// </summary>
        /// <param name="printerPortName"></param>
        /// <param name="printerUUID"></param>
        /// <returns></returns>
        public bool MatchPrinterPortAndUUID(string printerPortName, string printerUUID)
        {
            bool result = false;

            try
            { 
                // A null or empty UUID returns false without touching the registry.
                if (!string.IsNullOrEmpty(printerUUID))
                {
                    // GetPrinterUUID returns the UUID without braces, while the container keys are
                    // named with them.
                    printerUUID = "{" + printerUUID + "}";

                    // If the key is missing, OpenSubKey returns null and GetValueNames throws; the
                    // catch logs it and the result stays false.
                    using (RegistryKey keyData = Registry.LocalMachine.OpenSubKey($@"{DeviceContainersKey}{printerUUID}\BaseContainers\{printerUUID}"))
                    {
                        foreach (string subKey in keyData.GetValueNames())
                        {
                            // Substring test, so a port name contained in a longer value name also
                            // matches.
                            if (subKey.Contains(printerPortName))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in MatchPrinterPortAndUUID() => {ex.Message}", DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to fetch IP addresses from registry
        /// </summary>
        /// <param name="regKeyName"></param>
        /// <param name="regKeyProperty"></param>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private bool GetIPFromPortConnection(string regKeyName, string regKeyProperty, out string ipAddress)
        {
            // ipAddress is always assigned, even when the method returns false, so the || chain
            // sees the value from the last source tried.
            ipAddress = GetRegkeyValue(regKeyName, regKeyProperty);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($@"Trying registry path ->{regKeyName} | property -> {regKeyProperty} | result = {ipAddress}", DebugLog.IndentType.None);
            }

            // Only a non-empty value counts as found; a value of spaces was trimmed to empty by
            // GetRegkeyValue and fails here.
            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Method to match UUID's in registry to identify the Printer Port name
        /// </summary>
        /// <param name="printerPortName"></param>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private bool MatchDeviceByDAFWSDProvider(string printerPortName, out string ipAddress)
        {
            ipAddress = null;

            try
            {
                // The WSD port key's "Printer UUID" value is tried first; the container scan in
                // GetPrinterUUID is only the fallback.
                string printerUUID = GetRegkeyValue($@"{printerUUIDRegkey}{printerPortName}", "Printer UUID");

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($@"Trying getting printer UUID from -> {printerUUIDRegkey}{printerPortName} | result = {printerUUID}", DebugLog.IndentType.None);
                }

                if (string.IsNullOrEmpty(printerUUID))
                {
                    // GetPrinterUUID returns the UUID without braces, or null when no container
                    // names the port.
                    printerUUID = GetPrinterUUID(printerPortName);
                }

                // With a null UUID, the path ends at the bare "urn:UUID:" prefix.
                ipAddress = GetRegkeyValue($@"{locationInformationRegkey}{printerUUID}", "LocationInformation");

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($@"Trying getting IP address from -> {locationInformationRegkey}{printerUUID} | property -> LocationInformation | result = {ipAddress}", DebugLog.IndentType.None);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in MatchDeviceByDAFWSDProvider(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Method to match UUID's in registry to identify the Printer Port name
        /// </summary>
        /// <param name="printerPortName"></param>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private bool MatchDeviceByAlternativeDAFWSDProvider(string printerPortName, out string ipAddress)
        {
            ipAddress = null;

            try
            {
                // Unlike MatchDeviceByDAFWSDProvider, this skips the WSD port key and goes
                // straight to the container scan.
                string printerUUID = GetPrinterUUID(printerPortName);                
                // Same key layout as above, but under the migration path and with the value name
                // "LocationInfo".
                ipAddress = GetRegkeyValue($@"{DAFWSDProvider}{printerUUID}", "LocationInfo");

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($@"Trying getting IP address from -> {DAFWSDProvider}{printerUUID} | property -> LocationInfo | result = {ipAddress}", DebugLog.IndentType.None);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in MatchDeviceByAlternativeDAFWSDProvider(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        private bool MatchDeviceByPrintEnum(string printerPortName, out string ipAddress)
        {
            ipAddress = null;

            try
            {
                // A null UUID makes the Contains call below throw ArgumentNullException; the catch
                // logs it and the method returns false.
                string printerUUID = GetPrinterUUID(printerPortName);

                using (RegistryKey printEnum = Registry.LocalMachine.OpenSubKey(PRINTENUM))
                {
                    // Subkeys are scanned in registry order, and the first one with a matching
                    // container and a non-empty location wins.
                    foreach (string subKey in printEnum.GetSubKeyNames())
                    {
                        using (RegistryKey keyData = Registry.LocalMachine.OpenSubKey(PRINTENUM + subKey))
                        {
                            if (keyData != null)
                            {
                                // ContainerID is compared by substring, so its braces do not stop
                                // a match against the brace-less UUID.
                                string containerID = keyData.GetValue("ContainerID")?.ToString();

                                if (containerID != null && containerID.Contains(printerUUID))
                                {
                                    string locationInfo = keyData.GetValue("LocationInformation")?.ToString();

                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage($@"Trying getting IP address from  -> {PRINTENUM}{subKey} | property -> LocationInformation | result = {locationInfo}", DebugLog.IndentType.None);
                                    }

                                    // A matching key with no location does not end the scan; later
                                    // subkeys are still tried.
                                    if (!string.IsNullOrEmpty(locationInfo))
                                    {
                                        ipAddress = locationInfo;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in MatchDeviceByPrintEnum(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Method to fetch the required value in registry
        /// </summary>
        /// <param name="regKeyName"></param>
        /// <param name="regKeyProperty"></param>
        /// <returns></returns>
        private string GetRegkeyValue(string regKeyName, string regKeyProperty)
        {
            string registryValue = null;

            try
            {
                //Get value from registry
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    // OpenSubKey returns null for a missing key, and GetValue returns the null
                    // default for a missing value; both give null here.
                    registryValue = key?.GetValue(regKeyProperty, null)?.ToString();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetRegkeyValue(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            // Trimmed so that values of only whitespace reach the callers' IsNullOrEmpty checks as
            // empty.
            return registryValue?.Trim();
        }

        /// <summary>
        /// Method to convert given value to IP address
        /// </summary>
        /// <param name="printerIPAddress"></param>
        private void ConvertToIPv4(ref string printerIPAddress)
        {
            try
            {
                // A failed lookup throws, and the catch leaves the argument unchanged.
                var host = Dns.GetHostEntry(printerIPAddress);

                if (host != null)
                {
                    if (host.AddressList?.Length > 0)
                    {
                        // The loop does not break, so with several IPv4 entries the last one in
                        // AddressList is kept; with none, including IPv6-only results, the
                        // argument stays as passed.
                        foreach (IPAddress ip in host.AddressList)
                        {
                            if (ip.AddressFamily == AddressFamily.InterNetwork)
                            {
                                printerIPAddress = ip.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in ConvertToIPv4() => {ex.Message}", DebugLog.IndentType.None);
                }
            }
        }

        private string GetPrinterUUID(string printerPortName)
        {
            string printerUUID = null;

            try
            {
                // An empty port name would match every value name through Contains, so null or
                // empty names return null at once.
                if (!string.IsNullOrEmpty(printerPortName))
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DeviceContainersKey))
                    {
                        // If DeviceContainers cannot be opened, key is null, the loop throws and
                        // the catch returns null.
                        foreach (string subKey in key.GetSubKeyNames())
                        {
                            // Each container is checked only through the BaseContainers subkey
                            // named like the container itself.
                            using (RegistryKey keyData = Registry.LocalMachine.OpenSubKey(DeviceContainersKey + subKey + @"\BaseContainers\" + subKey))
                            {
                                foreach (string valueName in keyData.GetValueNames())
                                {
                                    if (valueName.Contains(printerPortName))
                                    {
                                        // Example: a container named "{X}" yields "X", the form
                                        // appended to the provider paths above.
                                        printerUUID = subKey.Replace("{", "").Replace("}", "");
                                        break;
                                    }
                                }
                            }

                            // Ends the outer scan once an inner match is found, since the inner
                            // break leaves only the value loop.
                            if (!string.IsNullOrEmpty(printerUUID))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetPrinterUUID() => {ex.Message}", DebugLog.IndentType.None);
                }
            }

            return printerUUID;
        }

        /// <summary>
        /// Method to sanitize the printer IP Address
        /// </summary>
        /// <param name="ipAddress"></param>
        private void ClearIPAddress(ref string ipAddress)
        {
            try
            {
                // Example: a value made of an http scheme prefix, host A.B.C.D, port 3911 and a
                // path loses the prefix, then everything from the last colon, leaving "A.B.C.D".
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = ipAddress.Trim();
                    ipAddress = ipAddress.Replace(@"http://", "");

                    // A second address after a comma is cut first, so that its colons are not
                    // taken for the port.
                    int firstComma = ipAddress.IndexOf(',');
                    if (firstComma >= 0)
                    {
                        ipAddress = ipAddress.Remove(firstComma);
                    }

                    // Removing from the last colon also drops any path after the port; a value
                    // without a colon keeps its path.
                    int lastColon = ipAddress.LastIndexOf(':');
                    if (lastColon >= 0)
                    {
                        ipAddress = ipAddress.Remove(lastColon);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in ClearIPAddress(): {ex.Message}", DebugLog.IndentType.None);
                }
            }
        }

        private List<IPInfo> GetIPs()
        {
            try
            {
                List<IPInfo> ips = new List<IPInfo>();
                // Splitting on both '\r' and '\n' yields empty strings between the pair, which the
                // check below skips.
                foreach (string row in GetARPResult().Split(new[] { '\n', '\r' }))
                {
                    if (!string.IsNullOrEmpty(row))
                    {
                        // Rows are split on spaces and tabs with empty pieces removed; for a
                        // neighbour row this gives address, physical address and type.
                        string[] tokens = row.Split(new[] { ' ', '\t' }).Where(n => !string.IsNullOrEmpty(n) ).ToArray();
                        // Three tokens are read as address, MAC and type, and two tokens as
                        // address and type with an empty MAC; rows with any other count are
                        // skipped.
                        if (tokens.Length == 3)
                        {
                            // CheckIP only rejects the listed prefixes, so any other first token,
                            // address or not, is kept.
                            if (CheckIP(tokens[0]))
                            {
                                ips.Add(new IPInfo(tokens[1], tokens[0], tokens[2]));
                            }
                        }
                        else if (tokens.Length == 2)
                        {
                            if (CheckIP(tokens[0]))
                            {
                                ips.Add(new IPInfo("", tokens[0], tokens[1]));
                            }
                        }
                    }
                }

                return ips;
            }
            catch (Exception ex)
            {
                // Errors from GetARPResult arrive here already wrapped and are wrapped once more.
                throw new Exception("IPInfo: Error Parsing 'arp -a' results", ex);
            }
        }

        private bool CheckIP(string entry)
        {
            // A plain text prefix test on the first token; entries starting with any of the listed
            // octets followed by a dot are dropped.
            return !entry.StartsWith("224.") && !entry.StartsWith("232.") && 
                   !entry.StartsWith("233.") && !entry.StartsWith("234.") && 
                   !entry.StartsWith("239.") && !entry.StartsWith("255.") &&
                   !entry.StartsWith("0.");
        }

        private string GetARPResult()
        {
            Process process = null;
            string ipString = string.Empty;

            try
            {
                // UseShellExecute must be false for RedirectStandardOutput to work, and
                // CreateNoWindow hides the console.
                ProcessStartInfo info = new ProcessStartInfo("arp", "-a");
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;

                process = Process.Start(info);
                // Reads the whole output, blocking until the command closes its output stream.
                ipString = process.StandardOutput.ReadToEnd();

                process.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("IPInfo: Error Retrieving 'arp -a' Results", ex);
            }
            finally
            {
                // Runs on both paths, so the process is closed when reading throws as well.
                if (process != null)
                {
                    process.Close();
                }
            }

            return ipString;
        }
    }
}
