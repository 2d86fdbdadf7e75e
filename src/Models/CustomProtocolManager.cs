/*
 * Turns the parsed command line into registering or removing the application's URL protocol
 * handler. CustomProtocol does the protocol registry work, and this class then writes or deletes
 * two state values under a fixed HKEY_LOCAL_MACHINE key. The constructor parses the arguments and
 * records the running assembly's path. Callers then check ParsingError and call
 * RegisteringActionRequested or UnregisteringActionRequested, and each acts only when its
 * command-line flag is set. The recorded assembly path is the executable the protocol launches.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Threading;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models
{
    class CustomProtocolManager
    {
        private string appProcessFile;
        private string appProcess;
        private string appPath;

        private static string _hpPath = HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();
        /// <summary>
        /// _keyName is built once, when the type initializes, from HPSACommon.Set64BitPath() and
        /// CommonUtils.GetHPPath(). Both state-data methods use it under HKEY_LOCAL_MACHINE.
        /// </summary>
        private static string _keyName = @"SOFTWARE\" + _hpPath + @"\HPActiveSupport\Resources" + @"\" + @"ObvoFen";

        public bool ParsingError
        {
            get;
            set;
        }

        //-----------------------------------------------------------------------
        // Constructor: CustomProtocolManager()
        //-----------------------------------------------------------------------
        public CustomProtocolManager()
        {
            try
            {
                // Starts as true so that a parse failure, the early return or any exception leaves
                // the flag set. It is cleared only after the path fields are filled.
                ParsingError = true;
                if (!CommandLineParser.ParseCommandLine(Environment.GetCommandLineArgs()))
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Parse command line failed. Exit.", DebugLog.IndentType.None);
                    return;
                }

                // Example: a location of C:\Tools\App.exe gives appProcess App.exe, then appPath
                // C:\Tools\ with its trailing backslash. Dropping the last four characters then
                // leaves appProcess as App.
                appProcessFile = Assembly.GetExecutingAssembly().Location;
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf("\\") + 1);
                appPath = appProcessFile.Substring(0, appProcessFile.Length - appProcess.Length);
                appProcess = appProcess.Substring(0, appProcess.Length - 4);
                ParsingError = false;
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in CustomProtocolManager(): " + exception.Message, DebugLog.IndentType.None);
            }
        }

        //-----------------------------------------------------------------------
        // Method: public bool RegisteringActionRequested()
        //-----------------------------------------------------------------------
        public bool RegisteringActionRequested()
        {
            bool retVal = false;
            try
            {
                if (CommandLineParser.Register)
                {
                    // The bool result of RegisterUrlProtocol is not checked, so this method
                    // returns true whenever the Register flag is set. Reading
                    // CustomProtocol.DebugLog returns the collected text and resets it. When debug
                    // logging is off it is not read and keeps growing.
                    CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);

                    retVal = true;
                    // retVal is already true here, and RegisterStateDataSupport catches its own
                    // exceptions, so a failed state-data write does not change the result.
                    RegisterStateDataSupport();
                    return retVal;
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RegisteringActionRequested(): " + exception.Message, DebugLog.IndentType.None);
            }
            return retVal;
        }

        //-----------------------------------------------------------------------
        // Method: public bool UnregisteringActionRequested()
        //-----------------------------------------------------------------------
        public bool UnregisteringActionRequested()
        {
            bool retVal = false;
            try
            {
                if (CommandLineParser.Unregister)
                {
                    // UnregisterUrlProtocol returns nothing and logs its own failures, so reaching
                    // the next lines does not mean removal succeeded.
                    CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);
                    retVal = true;
                    // As with registration, the result is already true and a failure inside
                    // UnregisterStateDataSupport is only logged.
                    UnregisterStateDataSupport();
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UnregisteringActionRequested(): " + exception.Message, DebugLog.IndentType.None);
            }
            return retVal;
        }

        private void RegisterStateDataSupport()
        {
            try
            {
                // CreateSubKey opens the key if it exists or creates it. SetValue given a bool
                // stores its string form, True, as a string value.
                using (RegistryKey tempRegistrySubKey = Registry.LocalMachine.CreateSubKey(_keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    tempRegistrySubKey.SetValue("StateDataSupport", true);
                    tempRegistrySubKey.SetValue("StateDataSupportVersion", "1.0.0.0");
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RegisterStateDataSupport(): " + exception.Message, DebugLog.IndentType.None);
            }
        }

        private void UnregisterStateDataSupport()
        {
            try
            {
                // If the key is missing, OpenSubKey returns null and the resulting exception is
                // only logged. DeleteValue throws when a value is absent, so if StateDataSupport
                // is already gone the version value is left in place.
                using (RegistryKey tempRegistrySubKey = Registry.LocalMachine.OpenSubKey(_keyName, true))
                {
                    tempRegistrySubKey.DeleteValue("StateDataSupport");
                    tempRegistrySubKey.DeleteValue("StateDataSupportVersion");
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UnregisterStateDataSupport(): " + exception.Message, DebugLog.IndentType.None);
            }
        }
    }
}
