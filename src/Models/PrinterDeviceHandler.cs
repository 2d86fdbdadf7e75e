/*
 * Builds a map of physical printers keyed by full serial number when constructed, and answers
 * lookups against that map afterwards. Discovery enumerates Win32_Printer through WMI and skips
 * software printers by DeviceID. For each remaining printer it asks IPSearcher for a device built
 * from registry data. If a serial number was requested on the command line and is still
 * unresolved, discovery then tries an ARP-based search matched to WMI ports, and finally a device
 * read from stored data by serial alone. Every failure is caught and only logged, so a failed
 * discovery leaves an empty or partial map rather than throwing.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ObvoFen.Models
{
    /// <summary>
    /// Both fields are assigned only inside DiscoverHPPrinters, which runs once from the
    /// constructor; every public member afterwards only reads the map.
    /// </summary>
    public class PrinterDeviceHandler
    {
        #region Private Member variable

        /// <summary>
        /// Keyed by FullSerialNumber. Insertions check ContainsKey before TryAdd, so the first
        /// device seen for a serial is kept and later duplicates are dropped.
        /// </summary>
        private ConcurrentDictionary<string, PrinterDevice> _PrinterDevices;

        /// <summary>
        /// Supplies the registry lookup, the ARP lookup and the port-to-UUID matching used by
        /// discovery.
        /// </summary>
        private IPSearcher _ipSearcher;
        #endregion

        #region Public Methods

        /// <summary>
        /// Discovery runs synchronously, so constructing the handler takes as long as all lookups
        /// need. Any exception is logged and swallowed, and the object stays usable with whatever
        /// was found.
        /// </summary>
        public PrinterDeviceHandler()
        {
            try
            {
                DiscoverHPPrinters();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in PrinterDeviceHandler(): " + ex.Message, DebugLog.IndentType.None); }
            }
        }
        private void DiscoverHPPrinters()
        {
            ManagementObjectCollection printerObjectCollection = null;
            try
            {
                _PrinterDevices = new ConcurrentDictionary<string, PrinterDevice>();
                _ipSearcher = new IPSearcher();
                PrinterDevice currentPrinterDevice = null;
                // Optional requested serial. When it is null or empty, every physical printer is
                // collected and the two targeted stages below are skipped.
                string serialNumber = CommandLineParser.PrinterSerialNumber?.Trim();
                // On failure this returns null, so the foreach below throws and the outer catch
                // ends discovery with an empty map.
                printerObjectCollection = GetPrintersFromWMI();

                foreach (var printer in printerObjectCollection)
                {
                    if (!IsVirtualPrinter(printer))
                    {
                        #region Registry Keys - Optimistic approach

                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("", DebugLog.IndentType.None); DebugLog.LogDebugMessage("Trying to get the IP Address from Registry for printer (" + printer?.ToString() + ") - Starting", DebugLog.IndentType.None); }
                        currentPrinterDevice = _ipSearcher?.GetPrinterDeviceFromRegistry(printer);

                        if (DebugLog.IsDebug) 
                        {
                            DebugLog.LogDebugMessage("Trying to get the IP Address from Registry for printer (" + printer?.ToString() + ") - Ending", DebugLog.IndentType.None); 
                            DebugLog.LogDebugMessage("", DebugLog.IndentType.None); 
                        }

                        // Devices without a serial are dropped, because the serial is the
                        // dictionary key.
                        if (currentPrinterDevice != null && !string.IsNullOrEmpty(currentPrinterDevice.FullSerialNumber))
                        {
                            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("IP Address " + currentPrinterDevice.Location + " found by Registry Keys to printer " + printer?.ToString(), DebugLog.IndentType.None); }

                            if (!_PrinterDevices.ContainsKey(currentPrinterDevice.FullSerialNumber))
                            {
                                _PrinterDevices.TryAdd(currentPrinterDevice.FullSerialNumber, currentPrinterDevice);

                                // Stops the first pass once a newly added serial contains the
                                // requested one as a substring. A match that was already present
                                // as a duplicate does not stop the scan.
                                if (!string.IsNullOrEmpty(serialNumber) && currentPrinterDevice.FullSerialNumber.Contains(serialNumber))
                                {
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                }

                // This is null when no serial was requested, when the request is not 10 to 14
                // characters long, or when no key contains it. In each of those cases the stages
                // below may run.
                string fullSerialNumber = GetFullSerialNumberFromPartialKey(serialNumber);
                // Stage two runs only when a serial was requested and the first pass produced no
                // matching key.
                if (!string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(fullSerialNumber))
                {
                    List<PrinterDevice> printerDeviceList = null;
                    PrinterDevice[] printerDevices = _ipSearcher?.GetPrinterDeviceFromARP(serialNumber);
                    if (printerDevices != null && printerDevices.Length > 0)
                    {
                        printerDeviceList = new List<PrinterDevice>();
                        // Re-walks the same WMI collection as the first pass, which is why
                        // disposal waits for the finally block.
                        foreach (var printer in printerObjectCollection)
                        {
                            if (!IsVirtualPrinter(printer))
                            {
                                #region Gather Data from WMI
                                string printerPort = printer["PortName"]?.ToString();
                                // The nullable casts let a missing WMI value become null instead
                                // of throwing.
                                bool? isDefault = (bool?)printer["Default"];
                                bool? isWorkOffline = (bool?)printer["WorkOffline"];
                                foreach (var printerDevice in printerDevices)
                                {
                                    // Each WMI printer is paired with the first ARP device whose
                                    // UUID matches its port. A device matched by several ports is
                                    // listed more than once, and the ContainsKey checks below
                                    // absorb the repeats.
                                    if (_ipSearcher?.MatchPrinterPortAndUUID(printerPort, printerDevice.UUID) ?? false)
                                    {
                                        printerDevice.IsDefault = isDefault ?? false;
                                        printerDevice.WorkOffline = isWorkOffline;
                                        printerDeviceList.Add(printerDevice);
                                        break;
                                    }
                                }
                                #endregion
                            }
                        }

                        if (printerDeviceList != null && printerDeviceList.Count > 0)
                        {
                            // Only the device whose serial contains the requested one is added. If
                            // no device matches, every matched device is added instead.
                            PrinterDevice reqDevice = printerDeviceList.Find(printer => { return printer.FullSerialNumber.Contains(serialNumber); });
                            if (reqDevice != null)
                            {
                                if (!_PrinterDevices.ContainsKey(reqDevice.FullSerialNumber))
                                {
                                    _PrinterDevices.TryAdd(reqDevice.FullSerialNumber, reqDevice);
                                }
                            }
                            else
                            {
                                foreach (var printerDevice in printerDeviceList)
                                {
                                    if (!_PrinterDevices.ContainsKey(printerDevice.FullSerialNumber))
                                    {
                                        _PrinterDevices.TryAdd(printerDevice.FullSerialNumber, printerDevice);
                                    }
                                }
                            }
                        }
                    }
                }
                // Recomputed because stage two may have just added the requested device.
                if (string.IsNullOrEmpty(fullSerialNumber))
                {
                    fullSerialNumber = GetFullSerialNumberFromPartialKey(serialNumber);
                }

                // Stage three builds a device from the serial alone and keeps it only if one of
                // the two stored-data readers succeeds. It is keyed by the requested string
                // itself.
                if (!string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(fullSerialNumber))
                {
                    currentPrinterDevice = new PrinterDevice { FullSerialNumber = serialNumber };
                    if (currentPrinterDevice.TryReadingPrinterDataFromHPSABySerialNumber() ||
                        currentPrinterDevice.TryReadingPrinterDataFromHPSAProfileBySerialNumber())
                    {
                        _PrinterDevices.TryAdd(currentPrinterDevice.FullSerialNumber, currentPrinterDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in DiscoverHPPrinters(): " + ex.Message, DebugLog.IndentType.None); }
            }
            finally
            {
                // Runs on every path, including after the early break or an exception.
                printerObjectCollection?.Dispose();
            }
        }
        /// <summary>
        /// DeviceID is substring-matched against a fixed list of software printer names; for
        /// example, any DeviceID containing "Fax" counts as virtual. A missing DeviceID throws
        /// inside the try, and the printer is then treated as physical.
        /// </summary>
        private bool IsVirtualPrinter(ManagementBaseObject printer)
        {
            bool isVirtualPrinter = false;
            try
            {
                string[] virtualDevices = new[] { "Microsoft Print to PDF", "Adobe PDF", "Print as a PDF", "Microsoft XPS Document Writer", "Send To OneNote", "Microsoft Office Live Meeting", "Fax", "Journal Note Writer", "OneNote" };
                string deviceID = printer["DeviceID"].ToString();
                virtualDevices.ToList().ForEach(device =>
                {
                    if (deviceID.Contains(device))
                    {
                        isVirtualPrinter = true;
                        // This return leaves only the lambda call for this entry. The remaining
                        // names are still checked, but the flag cannot go back to false.
                        return;
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in IsVirtualPrinter(): " + ex.Message, DebugLog.IndentType.None); }
            }
            return isVirtualPrinter;
        }
        /// <summary>
        /// Returns null on failure. The searcher is disposed right away, but the returned
        /// collection belongs to the caller, which disposes it.
        /// </summary>
        private ManagementObjectCollection GetPrintersFromWMI()
        {
            ManagementObjectCollection results = null;
            try
            {
                // The lookups in this class read only these five properties.
                string wql = "select DeviceID, Name, Default, PortName, WorkOffline from Win32_Printer";
                using (ManagementObjectSearcher printerSearch = new ManagementObjectSearcher(wql))
                {
                    results = printerSearch.Get();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrintersFromWMI() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return results;
        }

        #endregion

        #region Public Read Only members
        /// <summary>
        /// Read only property which returns true if at least one HP printer is detected on the system.
        /// </summary>
        public bool HPPrinterDetected => (_PrinterDevices?.Count > 0);
        #endregion

        #region Private Methods

        /// <summary>
        /// Works only for inputs of 10 to 14 characters; shorter or longer input, or no containing
        /// key, gives null. A null input throws on Length, is caught, and also gives null. Because
        /// return inside ForEach ends only that lambda call, when two keys contain the input the
        /// later one in enumeration order wins.
        /// </summary>
        private string GetFullSerialNumberFromPartialKey(string partialSerialNumber)
        {
            string fullSerialNumber = null;
            try
            {
                if (_PrinterDevices != null && partialSerialNumber.Length >= 10 && partialSerialNumber.Length < 15)
                {
                    _PrinterDevices.Keys.ToList().ForEach(key =>
                    {
                        if (key.Contains(partialSerialNumber))
                        {
                            fullSerialNumber = key;
                            return;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetFullSerialNumberFromPartialKey() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return fullSerialNumber;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The partial-key resolution comes first, so even an exact full serial is found only if it
        /// is 10 to 14 characters long. A 15-character stored serial, for example, returns null.
        /// </summary>
        public PrinterDevice GetPrinterDevice(string serialNumber)
        {
            PrinterDevice printerDevice = null;
            try
            {
                string fullSerialNumber = GetFullSerialNumberFromPartialKey(serialNumber);

                if (!string.IsNullOrEmpty(fullSerialNumber))
                {
                    if (_PrinterDevices.ContainsKey(fullSerialNumber))
                    {
                        printerDevice = _PrinterDevices[fullSerialNumber];
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterDevice() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return printerDevice;
        }
        /// <summary>
        /// Returns the last device flagged IsDefault in dictionary enumeration order. It returns
        /// null when no device is flagged or when the map was never built.
        /// </summary>
        public PrinterDevice GetDefaultPrinterDevice()
        {
            PrinterDevice printerDevice = null;
            try
            {
                _PrinterDevices?.Values?.ToList().ForEach(device =>
                {
                    if (device.IsDefault)
                    {
                        printerDevice = device;
                        return;
                    }
                });
                
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetDefaultPrinterDevice() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return printerDevice;
        }

        /// <summary>
        /// Linear maximum over PrintCount starting from -1, so a device with count 0 can still be
        /// chosen. Because the comparison is strict, ties keep the first device seen; counts 3, 7,
        /// 7 yield the first device with 7. The result is null only for an empty or missing map.
        /// </summary>
        public PrinterDevice GetMostUsedPrinterDevice()
        {
            PrinterDevice printerDevice = null;
            try
            {
                int printedCount = -1;

                _PrinterDevices?.Values?.ToList().ForEach(device =>
                {
                    if (device.PrintCount > printedCount)
                    {
                        printerDevice = device;
                        printedCount = device.PrintCount;
                    }
                });

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetMostUsedPrinterDevice() => " + ex.Message, DebugLog.IndentType.None); }
            }
            return printerDevice;
        }

        #endregion
    }
}
