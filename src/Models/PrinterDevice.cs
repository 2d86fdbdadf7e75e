/*
 * Holds one printer's identity and display data and reads its state on demand. Identity fields are
 * filled from two registry device lists, one under HKEY_LOCAL_MACHINE and one under
 * HKEY_CURRENT_USER, by scanning subkeys for a FullSerialNumber match;
 * TryReadingAdditionalDataFromHPSA instead matches subkey names against the serial. Status and
 * firmware-update status are cached in nullable fields, filled in the background by UpdateStatus
 * or on first read by the getters, both through EmbeddedPrinterService. Setting FullSerialNumber
 * also sets SerialNumber, and the serial-based lookups need FullSerialNumber set first.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoFen.Models
{
    /// <summary>
    /// Printer details
    /// </summary>
    public class PrinterDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PrinterDevice() { }

        /// <summary>
        /// Printer set as default printer in Windows
        /// </summary>
        public bool IsDefault { get; set; }
        
        /// <summary>
        /// Printer's Image URI
        /// </summary>
        public string ImageUri { get; set; }
        
        /// <summary>
        /// Printer's ImageFile
        /// </summary>
        public string ImageFile { get; set; }
        
        /// <summary>
        /// Printer's Name
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Printer's Print Count
        /// </summary>
        public int PrintCount { get; set; }
        
        /// <summary>
        /// Printer's ProductNumber
        /// </summary>
        public string ProductNumber { get; set; }
        
        /// <summary>
        /// Printer's ProductLineCode
        /// </summary>
        public string ProductLineCode { get; set; }
        
        /// <summary>
        /// Printer's ProductFeature
        /// </summary>
        public string ProductFeature { get; set; }
        
        /// <summary>
        /// Printer's Location
        /// </summary>
        public string Location { get; set; }
        
        /// <summary>
        /// Printer's SamsungSerial
        /// </summary>
        public string SamsungSerial { get; set; }
        
        /// <summary>
        /// Printer's WorkOffline parameter set in Windows
        /// </summary>
        public bool? WorkOffline { get; set; }

        /// <summary>
        /// Printer's UUID
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// Printer's serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Printer's full serial number
        /// </summary>
        public string FullSerialNumber
        {
            // Returns the stored value unchanged; the 10-character form is read through
            // SerialNumber.
            get
            {
                return _fullSerialNumber;
            }

            set
            {
                _fullSerialNumber = value;
                // SerialNumber keeps at most the first 10 characters: a 12-character
                // "ABCDEFGHIJKL" gives "ABCDEFGHIJ", and an 8-character value is copied whole.
                // Setting null throws NullReferenceException from Length.
                SerialNumber = _fullSerialNumber.Length <= 10 ? _fullSerialNumber : _fullSerialNumber.Substring(0, 10);
            }
        }

        /// <summary>
        /// Backing field, written only by the setter above, which keeps SerialNumber in step.
        /// </summary>
        private string _fullSerialNumber;

        /// <summary>
        /// Update printer states - Status and Firmware Update on respective tasks
        /// </summary>
        internal void UpdateStatus()
        {
            try
            {
                // Two lookups run in parallel on pool threads. Both tasks are started and not
                // awaited, so the method returns before either cache field is set.
                List<Task> tasks = new List<Task>()
                {
                    new Task(() =>
                    {
                        // Writes the same field the Status getter reads; until the task ends, a
                        // getter still sees null and fetches the value itself.
                        _ePrinterStatus = EmbeddedPrinterService.GetPrinterStatus(this);
                    }),

                    new Task(() =>
                    {
                        _eAutoFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(this);
                    })
                };

                // Tasks are only started, so an exception inside a task stays in that task; the
                // catch below sees only errors raised while creating or starting them.
                tasks.ForEach(task =>
                {
                    task.Start();
                });
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in UpdateStatus(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Printer's Status
        /// </summary>
        public EPrinterStatus Status
        {
            get
            {
                // Null means not yet fetched; once a value is stored, later reads reuse it and do
                // not call the service again.
                if (_ePrinterStatus == null)
                {
                    _ePrinterStatus = EmbeddedPrinterService.GetPrinterStatus(this);
                }

                return _ePrinterStatus.Value;
            }
        }
        /// <summary>
        /// Cache for Status, written by both the getter and UpdateStatus.
        /// </summary>
        private EPrinterStatus? _ePrinterStatus;

        /// <summary>
        /// Printer's Firmware Update Status
        /// </summary>
        public EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus
        {
            get
            {
                // Same lazy pattern as Status; EnableAutomaticFirmwareUpdates is the only place
                // that refreshes an already cached value.
                if (_eAutoFirmwareUpdateStatus == null)
                {
                    _eAutoFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(this);
                }

                return _eAutoFirmwareUpdateStatus.Value;
            }
        }
        /// <summary>
        /// Cache for AutomaticFirmwareUpdateStatus, written by the getter, UpdateStatus and
        /// EnableAutomaticFirmwareUpdates.
        /// </summary>
        private EAutoFirmwareUpdateStatus? _eAutoFirmwareUpdateStatus;

        /// <summary>
        /// Method to set Printer's Firmware Update
        /// </summary>
        /// <param name="enableAutomaticFirmware"></param>
        /// <returns></returns>
        public EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdates(bool enableAutomaticFirmware)
        {
            // The service receives this device and the wanted setting; only a Changed result
            // refreshes the cached status.
            EAutoFirmwareStatusChangedResult eAutoFirmwareStatusChangedResult = EmbeddedPrinterService.EnableAutomaticFirmwareUpdates(this, enableAutomaticFirmware);

            //Update status
            if (eAutoFirmwareStatusChangedResult == EAutoFirmwareStatusChangedResult.Changed)
            {
                // Re-reads rather than assuming the new state, so the cache holds what the service
                // reports after the change.
                _eAutoFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(this);
            }

            // Returned as is, whatever the outcome; any result other than Changed leaves the cache
            // untouched.
            return eAutoFirmwareStatusChangedResult;
        }

        /// <summary>
        /// Method to fetch information about the printer from HPSA
        /// </summary>
        internal bool TryReadingPrinterDataFromHPSABySerialNumber()
        {
            // Stays false unless some subkey matches, and also when the devices key is missing,
            // because GetSubKeyNames on a null key throws into the catch.
            bool result = false;

            try
            {
                // Subkeys under the machine-wide devices path are scanned in registry order, and
                // the first whose FullSerialNumber contains this device's full serial fills the
                // fields.
                using (RegistryKey hpsaKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(devicesKeyPath))
                {
                    foreach (string subKey in hpsaKey.GetSubKeyNames())
                    {
                        // Failures in one subkey, such as a missing value, are caught inside
                        // ReadRegistryData, and the scan continues with the next.
                        if (ReadRegistryData(subKey, "FullSerialNumber", FullSerialNumber))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in TryReadingPrinterDataFromHPSABySerialNumber(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to extract printer details from HPSA's registry
        /// </summary>
        /// <param name="serialNumberKey"></param>
        /// <param name="keyNameParam"></param>
        /// <param name="keyValueParam"></param>
        /// <returns></returns>
        private bool ReadRegistryData(string serialNumberKey, string keyNameParam, string keyValueParam)
        {
            bool result = false;

            try
            {
                // serialNumberKey is a subkey name, appended after the trailing backslash of
                // devicesKeyPath.
                using (Microsoft.Win32.RegistryKey printerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(devicesKeyPath + serialNumberKey))
                {
                    if (printerKey != null)
                    {
                        string propertyValue = printerKey.GetValue(keyNameParam)?.ToString();

                        // Substring match of the stored value against this device's serial; a
                        // missing stored value throws NullReferenceException, which the catch
                        // below treats as a non-match.
                        if (propertyValue.Contains(keyValueParam))
                        {
                            Name = printerKey.GetValue("ProductName")?.ToString();
                            // A missing or non-numeric pCount gives 0.
                            PrintCount = int.TryParse(printerKey.GetValue("pCount")?.ToString(), out int pCount) ? pCount : 0;
                            ProductNumber = printerKey.GetValue("ProductNumber")?.ToString();
                            // Overwrites the full serial with the stored one, which may be longer
                            // than the searched value, and recomputes SerialNumber. A missing
                            // stored serial throws in the setter, leaving the fields above already
                            // set and the result false.
                            FullSerialNumber = printerKey.GetValue("FullSerialNumber")?.ToString();
                            ImageFile = printerKey.GetValue("ProductImageFile")?.ToString();
                            ImageUri = printerKey.GetValue("LgImgUri")?.ToString();
                            ProductLineCode = printerKey.GetValue("ProductLineCode")?.ToString();
                            // ProductFeature is always reset to empty here.
                            ProductFeature = "";
                            SamsungSerial = printerKey.GetValue("SamsungSerial")?.ToString();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in ReadRegistryData(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to fetch information about the printer from HPSA user profile
        /// </summary>
        internal bool TryReadingPrinterDataFromHPSAProfileBySerialNumber()
        {
            bool result = false;

            try
            {
                // Same scan as TryReadingPrinterDataFromHPSABySerialNumber, but under
                // HKEY_CURRENT_USER and the profile devices path.
                using (RegistryKey hpsaKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(hpsaProfileDevicesKeyPath))
                {
                    foreach (string subKey in hpsaKey.GetSubKeyNames())
                    {
                        if (ReadHPSAProfileRegistryData(subKey, "FullSerialNumber", FullSerialNumber))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in TryReadingPrinterDataFromHPSAProfileBySerialNumber(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to extract printer details from HPSA user profile's registry
        /// </summary>
        /// <param name="serialNumberKey"></param>
        /// <param name="keyNameParam"></param>
        /// <param name="keyValueParam"></param>
        /// <returns></returns>
        private bool ReadHPSAProfileRegistryData(string serialNumberKey, string keyNameParam, string keyValueParam)
        {
            bool result = false;

            try
            {
                // Opened under HKEY_CURRENT_USER from the profile path, not from devicesKeyPath.
                using (Microsoft.Win32.RegistryKey printerKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(hpsaProfileDevicesKeyPath + serialNumberKey))
                {
                    if (printerKey != null)
                    {
                        string propertyValue = printerKey.GetValue(keyNameParam)?.ToString();

                        // Same substring match as the machine-wide reader; a missing value throws
                        // and counts as a non-match.
                        if (propertyValue.Contains(keyValueParam))
                        {
                            Name = printerKey.GetValue("ProductName")?.ToString();
                            ProductNumber = printerKey.GetValue("ProductNumber")?.ToString();
                            FullSerialNumber = printerKey.GetValue("FullSerialNumber")?.ToString();
                            ImageUri = printerKey.GetValue("ImageLink")?.ToString();

                            // The image link is kept only if it ends in .png, .jpg, .jpeg or .bmp,
                            // in any letter case; otherwise ImageLinkHR1 is tried, then
                            // ImageLinkHR2. Example: a link ending ".svg" falls through to HR1,
                            // and an HR1 ending ".PNG" is kept. An empty or missing link is not
                            // replaced.
                            if (!string.IsNullOrEmpty(ImageUri) && !ImageUri.ToLower().EndsWith(".png") && !ImageUri.ToLower().EndsWith(".jpg") && !ImageUri.ToLower().EndsWith(".jpeg") && !ImageUri.ToLower().EndsWith(".bmp"))
                            {
                                ImageUri = printerKey.GetValue("ImageLinkHR1")?.ToString();
                            }

                            // Also runs after HR1, so HR2 replaces an HR1 that lacks an image
                            // extension, whatever HR2 holds.
                            if (!string.IsNullOrEmpty(ImageUri) && !ImageUri.ToLower().EndsWith(".png") && !ImageUri.ToLower().EndsWith(".jpg") && !ImageUri.ToLower().EndsWith(".jpeg") && !ImageUri.ToLower().EndsWith(".bmp"))
                            {
                                ImageUri = printerKey.GetValue("ImageLinkHR2")?.ToString();
                            }

                            ProductLineCode = printerKey.GetValue("ProductLineCode")?.ToString();
                            ProductFeature = "";
                            SamsungSerial = printerKey.GetValue("SamsungSerial")?.ToString();
                            // PrintCount and ImageFile are not read from the profile key and keep
                            // their earlier values.
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in ReadHPSAProfileRegistryData(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to fetch addtional information about the printer from HPSA
        /// </summary>
        internal bool TryReadingAdditionalDataFromHPSA()
        {
            bool result = false;

            try
            {
                // A missing devices key or a null FullSerialNumber throws inside the try, and the
                // method returns false.
                using (Microsoft.Win32.RegistryKey hpsaKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(devicesKeyPath))
                {
                    foreach (string subKey in hpsaKey.GetSubKeyNames())
                    {
                        // The reverse of the serial search: a subkey name contained in the full
                        // serial matches, and the first one read sets the fields and the result.
                        if (FullSerialNumber.Contains(subKey) && ReadRegistryData(subKey))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in TryReadingAdditionalDataFromHPSA(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to read addtional details needed for the printer from HPSA
        /// </summary>
        /// <param name="printerSerialNumber"></param>
        /// <returns></returns>
        private bool ReadRegistryData(string printerSerialNumber)
        {
            bool result = false;

            try
            {
                // Unlike the three-argument overload, this one checks nothing but the key's
                // presence and leaves Name, PrintCount, ProductNumber and the serial numbers
                // untouched.
                using (Microsoft.Win32.RegistryKey printerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(devicesKeyPath + printerSerialNumber))
                {
                    if (printerKey != null)
                    {
                        // Missing values set these fields to null, overwriting anything read
                        // earlier.
                        ImageFile = printerKey.GetValue("ProductImageFile")?.ToString();
                        ImageUri = printerKey.GetValue("LgImgUri")?.ToString();
                        ProductLineCode = printerKey.GetValue("ProductLineCode")?.ToString();
                        ProductFeature = "";
                        SamsungSerial = printerKey.GetValue("SamsungSerial")?.ToString();
                        // True whenever the key exists, even if every value above was missing.
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in ReadRegistryData(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return result;
        }

        /// <summary>
        /// Constants to hold paths to HPSA's registry locations
        /// </summary>
        private static readonly string devicesKeyPath = 
            $@"SOFTWARE\{IXVEVO.SupportFramework.Common.Utilities.HPSACommon.Set64BitPath()}{CommonUtils.GetHPPath()}\HPActiveSupport\Devices\";
        /// <summary>
        /// Profile path, read under HKEY_CURRENT_USER; unlike devicesKeyPath it has no Set64BitPath
        /// segment. Both paths are static readonly and built once, when the type is first used.
        /// </summary>
        private static readonly string hpsaProfileDevicesKeyPath = 
            $@"SOFTWARE\{CommonUtils.GetHPPath()}\HPSF\Devices\";
    }
}
