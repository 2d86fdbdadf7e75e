using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Static helpers that write and remove the registry entries for a URL protocol handler. Each
    /// step catches its own exceptions and records them in an in-memory log instead of throwing.
    /// </summary>
    public class CustomProtocol
    {
        private static string debugLog;

        /// <summary>
        /// Appends a timestamped line to the shared log. The header is added on the first call
        /// after the log was read or first used.
        /// </summary>
        private static void LogInternal(string msg)
        {
            if (debugLog == null)
            {
                debugLog = "---CustomProtocol logging begin---\r\n";
            }
            debugLog = debugLog + DateTime.Now.ToString() + ": \t" + msg + "\r\n";
        }

        /// <summary>
        /// Returns the text gathered so far plus an end marker, then clears it, so each read covers
        /// only entries since the last read. With nothing logged, the result is just the end line.
        /// </summary>
        public static string DebugLog
        {
            get
            {
                string logReturn = debugLog + DateTime.Now.ToString() + ": ---CustomProtocol logging end---";
                debugLog = null;
                return logReturn;
            }
        }

        /// <summary>
        /// Disables the browser warning about 'Do you want to allow this website to open this program' for a given 'protocol execute' reg path
        /// </summary>
        /// <param name="regPath"></param>
        private static void disableOpenWarning(string regPath)
        {
            try
            {
                // Disable the Internet Explorer prompt to show the 'ProtocolExecute' dialog
                var regKeyIePe = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (regKeyIePe == null)
                {
                    regKeyIePe = Registry.LocalMachine.CreateSubKey(regPath);
                }
                // Writes 0 as a DWORD. The key is created first when absent, so the value can
                // always be set.
                regKeyIePe.SetValue("WarnOnOpen", 00000000, RegistryValueKind.DWord);
                regKeyIePe.Close();
            }
            catch (Exception ex)
            {
                LogInternal(string.Format("exception in method disableOpenWarning: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Add or remove the registry key that disables the 'This client is trying to open an external program' security warning in the browser.
        /// </summary>
        /// <param name="regPath">The registry path to write to.  This path is different in 32 bit vs 64 bit diagnostics.</param>
        /// <param name="exePath">The path to this executable that will be launched when the custom protocol is encountered.</param>
        /// <param name="addKey">True to add the key that disables the warning, False to remove the key</param>
        private static void AddOrRemoveSecurityWarningKey(string regPath, string exePath, bool addKey)
        {
            try
            {
                // Splits at the last backslash: "C:\Tools\app.exe" gives appName "app.exe" and
                // appPath "C:\Tools". A path with no backslash throws in the second Substring, and
                // the error is only logged.
                string appName = exePath.Substring(exePath.LastIndexOf("\\") + 1);
                string appPath = exePath.Substring(0, exePath.LastIndexOf("\\"));

                // If the policy key itself is absent, key is null and the loop throws. That is
                // caught and logged, and nothing is written.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath, true))
                {
                    // Get the GUID value from the registry
                    // We need to do this because the GUID is different on different PCs
                    string guidName = null;
                    RegistryKey lrKey = null;
                    bool keyFound = false;
                    // Entries are matched on their AppName value only. The first subkey with the
                    // same file name is reused, whatever folder its AppPath holds.
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        guidName = subKeyName;
                        lrKey = Registry.LocalMachine.OpenSubKey(regPath + "\\" + guidName);
                        if ((lrKey != null) && (lrKey.GetValue("AppName", string.Empty).ToString() == appName))
                        {
                            LogInternal("Elevation key exists at " + regPath + "\\" + guidName);
                            keyFound = true;
                            break; // we found our GUID so no need to continue
                        }
                        // Another program's key is closed and let go, so it is not deleted below.
                        lrKey?.Close();
                        lrKey = null;
                    }

                    // If elevation key is not found and we are trying to add...simply create it
                    if (!keyFound)
                    {
                        if (addKey)
                        {
                            LogInternal("Elevation key didnt exist, so creating new one");
                            // A new entry gets a fresh braced GUID as its name so it cannot
                            // collide with existing subkeys.
                            guidName = "{" + System.Guid.NewGuid() + "}"; // see http://msdn.microsoft.com/en-us/library/system.guid.aspx
                            lrKey = Registry.LocalMachine.CreateSubKey(regPath + "\\" + guidName);
                        }
                    }
                    else
                    {
                        if (addKey)
                        {
                            // The key found during the search was opened read-only, so it is
                            // reopened writable before values are set.
                            lrKey.Close();
                            lrKey = Registry.LocalMachine.OpenSubKey(regPath + "\\" + guidName, true);
                        }
                    }

                    // Write to the registry
                    if (lrKey != null)
                    {
                        if (addKey)
                        {
                            // The same three values are written whether the entry is new or
                            // reused, so registering again overwrites rather than duplicates.
                            LogInternal("Setting app settings at " + regPath + "\\" + guidName);
                            lrKey.SetValue("AppName", appName);
                            lrKey.SetValue("AppPath", appPath);
                            lrKey.SetValue("Policy", 3, RegistryValueKind.DWord);
                            lrKey.Close();
                        }
                        else
                        {
                            // When removing and no entry matched, lrKey is null and this branch is
                            // skipped. The delete goes through the writable parent after the
                            // subkey handle is closed.
                            LogInternal("Deleting elevation key from " + regPath + "\\" + guidName);
                            lrKey.Close();
                            key.DeleteSubKeyTree(guidName); // delete the whole key
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInternal(string.Format("exception in method AddOrRemoveSecurityWarningKey: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Add registry entries required to register a program to launch on a custom protocol command.
        /// </summary>
        /// <param name="UrlProtocol">The protocol that should launch the program.  Examples are "pdoh", "hpcai"</param>
        /// <param name="exePath">The path to the program that should launch on receipt of the custom protocol</param>
        /// <returns>True if the registry update succeeds, false if it fails</returns>
        public static bool RegisterUrlProtocol(string UrlProtocol, string exePath)
        {
            // Add the required registry entries
            // This registration code should work for IE and Firefox.
            try
            {
                // Opening for write before creating means a rerun updates the existing protocol
                // key.
                var regKey = Registry.ClassesRoot.OpenSubKey(UrlProtocol, true);
                if (regKey == null)
                {
                    regKey = Registry.ClassesRoot.CreateSubKey(UrlProtocol);
                }
                // The empty value name sets the key's default value. The empty "URL Protocol"
                // value marks the key as a URL protocol.
                regKey.SetValue("", "URL: " + UrlProtocol + " Protocol");
                regKey.SetValue("URL Protocol", "");
                // The command key is created before the parent handle is closed. regKey is then
                // reused to hold it.
                RegistryKey commandKey = regKey.CreateSubKey(@"shell\open\command");
                regKey.Close();
                regKey = commandKey;
                // Quoting exePath keeps paths with spaces as one argument.
                regKey.SetValue("", "\"" + exePath + "\" %1");
                if (regKey != null)
                {
                    regKey.Close();
                }

                // The %1 in the executable path passes the whole URL to the executable.

                // Disable the Internet Explorer prompt to show the 'ProtocolExecute' dialog
                disableOpenWarning("Software\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol);

                // If this is 64 bit machine, disable IE prompt for 'ProtocolExecute' in Wow6432Node also
                if (Is64Bit())
                {
                    disableOpenWarning("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol);
                }

                // Use the ElevationPolicy key to disabled the warning "This client is trying to open an external program"
                // There is a separate key for 64 bit vs 32 bit processes
                AddOrRemoveSecurityWarningKey("Software\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, true);

                // If this is 64 bit machine, disable IE prompt for 'ElevationPolicy' in Wow6432Node too
                if (Is64Bit())
                {
                    AddOrRemoveSecurityWarningKey("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, true);
                }

                // Reached even when the warning steps failed, since they log their own errors.
                // Only a failure writing the protocol key itself returns false.
                return true;
            }
            catch (Exception ex)
            {
                LogInternal("RegisterUrlProtocol error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reverses the registration entries (unregister instead of registering)
        /// </summary>
        /// <param name="UrlProtocol">The string identifier used as the CustomProtocol to hook (for example "pdoh", "hpcai")</param>
        /// <param name="exePath"></param>
        public static void UnregisterUrlProtocol(string UrlProtocol, string exePath)
        {
            // DeleteSubKeyTree with false does not throw for a missing key, so unregistering twice
            // is harmless.
            try
            {
                // Remove the custom protocol registration
                Registry.ClassesRoot.DeleteSubKeyTree(UrlProtocol, false);

                // Remove the Internet Explorer prompt to show the 'ProtocolExecute' dialog.
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol, false);

                // If this is 64 bit machine, also remove the 'ProtocolExecute' key from Wow6432Node
                if (Is64Bit())
                {
                    Registry.LocalMachine.DeleteSubKeyTree("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol, false);
                }

                // Remove the ElevationPolicy key that disabled the warning "This client is trying to open an external program"
                // there is a seperate key for 64 bit vs 32 bit processes
                AddOrRemoveSecurityWarningKey("Software\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, false);

                // If this is 64 bit machine, also remove the 'ElevationPolicy' key from Wow6432Node
                if (Is64Bit())
                {
                    AddOrRemoveSecurityWarningKey("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, false);
                }

                // Remove any previous registration from firefox
                ClearFirefox("\"" + UrlProtocol + "\"");
            }
            catch (Exception e)
            {
                LogInternal("UnregisterUrlProtocol error: " + e.Message);
            }
        }

        /// <summary>
        /// Determines if the Windows OS is 64 bit compatible.
        /// </summary>
        public static bool Is64Bit()
        {
            // Reports 64-bit when this file exists under the system drive's root, and false
            // whenever it is absent.
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"windows\syswow64\notepad.exe");
        }

        /// <summary>
        /// Locates the Firefox JSON file that stores all protocol registered handlers
        /// if the containing folder does not exists, this new installation (nothing else to update inside the JSON)
        /// </summary>
        /// <param name="customerProtocol"></param>
        private static void ClearFirefox(string customerProtocol)
        {
            try
            {
                string jsonFilePath = GetHandlersPath();
                // No handlers file means nothing to clear.
                if (!File.Exists(jsonFilePath))
                    return;

                string handlers = File.ReadAllText(jsonFilePath);
                if (string.IsNullOrEmpty(handlers))
                    return;


                // The json file may store handlers from multiple 'console' applications
                //    por example, there was 'hp' and 'pdor' custom scheme
                // we need to find the parent item that corresponds
                //    to the specific SchemeName we are dealing with
                int pos = handlers.IndexOf(customerProtocol.ToLowerInvariant());
                // handlers[pos - 1] is read below, so the match must start after the first
                // character.
                if (pos > 0)
                {
                    // The cut runs from the quoted name to the first closing brace after it.
                    int posEnd = handlers.IndexOf("}", pos);
                    if (posEnd > pos)
                    {
                        // We must also remove the previous comma
                        if (handlers[pos - 1] == ',')
                            pos--;
                        string sToRemove = handlers.Substring(pos, posEnd - pos + 1);
                        // Replace removes every identical occurrence of that text, not only the
                        // one found.
                        handlers = handlers.Replace(sToRemove, "");
                        File.WriteAllText(jsonFilePath, handlers);
                    }
                }
            }
            catch (Exception ex)
            {
                LogInternal("Program - ClearFirefox() - Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the expected location for the FireFox Protocols JSON file
        /// </summary>
        public static string GetHandlersPath()
        {
            // We need to parse profiles.ini to find location of Mozilla handlers.json file:
            //  "<Appdata>\Roaming\Mozilla\firefox\<Profile>\handlers.json"
            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla");
            if (!Directory.Exists(appDataFolder))
                return string.Empty;
            string appDataFocusFolder = Path.Combine(appDataFolder, "firefox");
            if (!Directory.Exists(appDataFocusFolder))
                return string.Empty;

            string profilesIni = Path.Combine(appDataFocusFolder, "profiles.ini");
            if (!File.Exists(profilesIni))
                return string.Empty;

            string[] iniLines = File.ReadAllLines(profilesIni);
            if (iniLines == null || iniLines.Length == 0)
                return string.Empty;

            int iniLinesCount = iniLines.Length;
            for (int lineIndex = 0; lineIndex < iniLinesCount; lineIndex++)
            {
                string iniLine = iniLines[lineIndex];
                if (string.IsNullOrEmpty(iniLine) || !iniLine.Contains("Path="))
                    continue;
                // Uses only the text between the first and second '='. Path.Combine keeps a rooted
                // value as is; a relative value resolves under the firefox folder.
                string subPath = iniLine.Split(new string[] { "="}, StringSplitOptions.None)[1];
                string pathTest = Path.Combine(Path.Combine(appDataFocusFolder, subPath), "handlers.json");
                if (File.Exists(pathTest))
                    return pathTest;
            }

            return string.Empty;
        }
    }
}
