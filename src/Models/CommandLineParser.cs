using System;
using System.Collections.Generic;
using System.Reflection;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models {
    internal class CommandLineParser {
        public static string AllArgs = string.Empty;
        public static string AppProtocolPrefix = "ObvoFen";
        private static string launcherprotocol = AppProtocolPrefix.ToLower() + "://";

        /// <summary>
        /// These properties are the parser's output. Properties that a given command line does not
        /// mention keep their previous values, including null for strings never assigned.
        /// </summary>
        public static bool Register { get; set; }
        public static bool Unregister { get; set; }
        public static string LaunchPoint { get; set; }
        public static string SessionId { get; set; }
        public static bool IsSilentMode { get; set; }
        public static bool IsStateDataEnabled { get; set; }
        public static bool IsVerboseMode { get; set; }
        public static string Context { get; set; }
        public static string Source { get; set; }
        public static string PrinterSerialNumber { get; set; }

        /// <summary>
        /// Returns false when any argument is empty, when a URL lacks '?', when URL fields fail the
        /// final check, when /register and /unregister are both given, or when no form matches.
        /// Otherwise it returns true with the properties filled.
        /// </summary>
        public static bool ParseCommandLine(String[] args) {
            char[] amps = { '&' };
            char[] equals = { '=' };
            string key = string.Empty;
            string val = string.Empty;
            string cmd = string.Empty;
            string inputParameters = string.Empty;

            if (DebugLog.IsDebug) {
                DebugLog.LogDebugMessage("args.length=" + args.Length + "\r\nargs: " + string.Join(" ", args), DebugLog.IndentType.None);
            }

            // A single empty argument rejects the whole command line.
            bool hasValidArgs = true;
            for (int i = 0; i < args.Length; i++) {
                if (string.IsNullOrEmpty(args[i])) {
                    hasValidArgs = false;
                }
            }

            if (hasValidArgs) {
                // With more than one argument the first one is left out, and a single argument is
                // used as it is. The remaining arguments are joined with one space between them.
                for (int i = args.Length > 1 ? 1 : 0; i < args.Length; i++) {
                    inputParameters += args[i] + " ";
                }
                inputParameters = inputParameters.Trim();
                if (inputParameters.EndsWith("/")) {
                    inputParameters = inputParameters.Substring(0, inputParameters.Length - 1);
                }

                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("InputParameters = " + inputParameters.Trim(), DebugLog.IndentType.None);
                }
                // The lower-cased input is used only for prefix tests, while values are taken from
                // inputParameters so that they keep their case.
                cmd = inputParameters.ToLower();
                // The bare protocol with nothing after it counts as a launch with the default
                // launch point "0".
                if (cmd.Equals(launcherprotocol)) {
                    LaunchPoint = "0";
                    return true;
                }
                if (cmd.StartsWith(launcherprotocol)) {
                    int len = cmd.Length;
                    int inputLen = launcherprotocol.Length;
                    if (len > inputLen) {
                        // From here cmd holds the original-case text after the prefix, for
                        // example "run?LaunchPoint=3".
                        cmd = inputParameters.Substring(inputLen, len - inputLen);
                        if (DebugLog.IsDebug) {
                            DebugLog.LogDebugMessage("Input = " + cmd, DebugLog.IndentType.None);
                        }
                    }

                    // Split the incoming URL through '?' initially. Check for parameters count before further split.
                    int index = cmd.IndexOf("?");
                    if (index < 0) { // Did not find '?' in the input
                        return false;
                    }
                    string action = cmd.Substring(0, index + 1); // Copy action.
                    cmd = cmd.Substring(index + 1); // Copy the param list after ?

                    // If there are no arguments following that then return.
                    if (string.IsNullOrEmpty(cmd)) {
                        return true;
                    }

                    //If there are arguments following, then split the next portion of the string based on '&' and '='
                    string[] paramlist = cmd.Split(amps);
                    foreach (string s in paramlist) {
                        // With a split limit of 2, "a=b=c" gives key "a" and value "b=c", and
                        // "flag" with no '=' gives the value "". If a key appears twice, the later
                        // pair wins.
                        string[] a = s.Split(equals, 2);
                        int n = a.Length;
                        key = a[0];
                        val = n == 1 ? "" : a[1];

                        // Keys match in any case, so "LAUNCHPOINT=2" sets LaunchPoint. Unknown
                        // keys are only logged.
                        switch (key.ToLower()) {
                            case "launchpoint":
                                int temp = 0;
                                // A value that is not an integer, such as "LaunchPoint=abc",
                                // leaves LaunchPoint unchanged. The value is stored as text, so
                                // "007" stays "007".
                                if (int.TryParse(val, out temp)) {
                                    LaunchPoint = val;
                                }
                                break;
                            case "sessionid":
                                SessionId = val;
                                break;
                            case "silentmode":
                                // Only "true" in any case gives true. Any other value, including
                                // an empty one, sets the flag to false.
                                IsSilentMode = val.ToLower() == "true";
                                break;
                            case "verbosemode":
                                IsVerboseMode = val.ToLower() == "true";
                                break;
                            case "enablestatedata":
                                IsStateDataEnabled = val.ToLower() == "true";
                                break;
                            case "context":
                                Context = val;
                                break;
                            case "source":
                                Source = val;
                                break;
                            case "serialnumber":
                                // Only the URL form upper-cases the serial number; the
                                // /serialnumber switch keeps the case it was given.
                                PrinterSerialNumber = val.ToUpper();
                                break;
                            default:
                                if (DebugLog.IsDebug) {
                                    DebugLog.LogDebugMessage("Unsupported parameter: " + key, DebugLog.IndentType.None);
                                }
                                break;
                        }
                    }

                    bool valueReturn = true;
                    // && binds tighter than ||, so the check fails when LaunchPoint is empty, or
                    // when state data is enabled and SessionId, Source or Context is missing. For
                    // example, "LaunchPoint=1&EnableStateData=true&SessionId=s" returns false
                    // because Source and Context are absent.
                    if (string.IsNullOrEmpty(LaunchPoint) || IsStateDataEnabled && (string.IsNullOrEmpty(SessionId) || string.IsNullOrEmpty(Source) || string.IsNullOrEmpty(Context))) {
                        valueReturn = false;
                    }
                    return valueReturn;
                } else if (args.Length == 1 && (
                    args[0].ToLower() == Assembly.GetExecutingAssembly().Location.ToLower()
                    || args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower()
                    || args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe")) {
                    LaunchPoint = "0";
                    return true;
                } else if (args.Length > 1) {
                    // This branch uses Environment.GetCommandLineArgs instead of args. That list
                    // holds the executable path at index 0 followed by every argument, including
                    // the one the join above left out.
                    List<string> listOfArgs = new List<string>(Environment.GetCommandLineArgs());

                    // Exists scans every entry, index 0 included, and compares case-insensitively.
                    // Either switch ends parsing before /p and /serialnumber are read.
                    Register = listOfArgs.Exists(obj => obj.ToLower() == "/register");
                    Unregister = listOfArgs.Exists(obj => obj.ToLower() == "/unregister");

                    if (Register && Unregister) {
                        if (DebugLog.IsDebug) {
                            DebugLog.LogDebugMessage("Parameters /Register and /Unregister cannot be used together.", DebugLog.IndentType.None);
                        }
                        return false;
                    } else if ((Register || Unregister)) {
                        return true;
                    }

                    //set the defaults before checking the parameters
                    LaunchPoint = "0";

                    // Starting at 1 skips the executable path. A value token after /p or
                    // /serialnumber is not skipped, so it is examined again as a switch and falls
                    // into default.
                    for (int i = 1; i < listOfArgs.Count; i++) {
                        bool hasError = true;
                        cmd = listOfArgs[i].ToLower();
                        switch (cmd) {
                            case "/p": //LaunchPoint command
                                // "/p 5" sets "5". "/p x", or /p as the last token, leaves "0" and
                                // only logs.
                                LaunchPoint = "0";
                                //next line should be an int
                                if (listOfArgs.Count > i + 1) {
                                    int temp = 0;
                                    string point = listOfArgs[i + 1];
                                    if (int.TryParse(point, out temp)) {
                                        LaunchPoint = point;
                                        hasError = false;
                                    }
                                }
                                if (hasError && DebugLog.IsDebug) {
                                    DebugLog.LogDebugMessage("Missed or invalid LaunchPoint (/p) value. Using 0 as default.", DebugLog.IndentType.None);
                                }
                                break;
                            case "/serialnumber": // SerialNumber command
                                PrinterSerialNumber = null;
                                // A next token starting with '/' is treated as another switch. For
                                // example, "/serialnumber /p 2" leaves PrinterSerialNumber null
                                // and still applies "/p 2".
                                if (listOfArgs.Count > i + 1 && !listOfArgs[i + 1].StartsWith("/")) {
                                    PrinterSerialNumber = listOfArgs[i + 1];
                                    hasError = false;
                                }
                                if (hasError && DebugLog.IsDebug) {
                                    DebugLog.LogDebugMessage("Missed or invalid SerialNumber value. Parameter is ignored.", DebugLog.IndentType.None);
                                }
                                break;
                            default:
                                // so far it's not a key-parameter. just skip it
                                break;
                        }
                    }
                    // The switch form returns true even when /p or /serialnumber had a bad value;
                    // the defaults set above stand.
                    return true;
                }
            }
            // This is reached for an empty argument, for no arguments at all, and for a single
            // argument that is neither a protocol URL nor the assembly's name.
            return false;
        }
    }
}
