/*
 * Holds application-wide static state and helpers. Page instances are cached in static fields.
 * Other helpers start processes and protocol URLs, call framework assemblies by reflection with a
 * temporary working-directory change, route mouse-wheel scrolling to the enclosing scroll viewer,
 * record reporting data and a registry entry at exit, and load the printer image with fallbacks.
 * Several members depend on static fields being assigned first: GetTestRunningPage reads
 * MainVMInstance, onBeforeExitTasks needs ReportingAgent, and GetPrinterImage reads
 * CurrentPrinterDevice. The exit sequence sets tracking data, then sends the report, clears
 * pending tasks and finally writes the registry. Most helpers catch exceptions and only log them
 * when debug logging is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Views.Controls;
using ObvoFen.Views.UserControls;
using IXVEVO.SupportFramework.Localization;
using ObvoFen.ViewModels;
using Microsoft.Win32;
using IXVEVO.SupportFramework.UI.Controls;
using System.Windows.Input;
using System.Windows;

namespace ObvoFen.Models
{
    internal class CommonUtils
    {
        public const string UrlProtocol = "obvofen";
        public static string AppName = "ObvoFen";
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Keeps the assembly location up to, but not including, its last backslash; "dir\app.exe"
        /// gives "dir". This runs once, during type initialization.
        /// </summary>
        public static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
        public static DataReporting ReportingAgent = null;
        public static PrinterOfflineDiag PrinterOfflineCheckObj = null;
        public static UserControl PreviousPage = null;
        public static TestRunning TestRunningPage = null;
        public static DetectPrinterError DetectPrinterErrorPage = null;
        public static DiagnosticRunning DiagnosticRunningPage = null;
        public static PrinterOfflineInfo PrinterOfflineInfoPage = null;
        public static MainWindowVM MainVMInstance;
        public static PSDrRunningOverlayVM PSDrRunningOverlayVMInstance;
        public static PrinterDevice CurrentPrinterDevice;
        private static string _currentLocale = null;
        /// <summary>
        /// Looked up once through the framework call and then cached. If the call fails and returns
        /// null, the field stays null and the next read tries again.
        /// </summary>
        public static string CurrentLocale { get { if (_currentLocale == null) { _currentLocale = CommonUtils.InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguage", null, null); } return CommonUtils._currentLocale; } }

        /// <summary>
        /// These lists are used only by LaunchCustomProtocol. List.Contains compares exactly, so
        /// case must match: "updates" is rejected where "Updates" is allowed.
        /// </summary>
        private static List<string> commandWhiteList = new List<string> { "HPSupportAssistant" };
        private static List<string> subCommandWhiteList = new List<string> { "Updates" };
        private static List<string> parameterWhiteList = new List<string> { "Device", "LaunchPoint" };

        /// <summary>
        /// Concatenating the characters gives "://". The following fields give "?", "&amp;" and "="
        /// in the same way.
        /// </summary>
        private static string protocolSeparator = ':'.ToString() + '/'.ToString() + '/'.ToString();
        private static string parameterSeparator = '?'.ToString();
        private static string keyValueParSeparator = '&'.ToString();
        private static string keyValueParEquals = '='.ToString();

        /// <summary>
        /// Always builds a new page and clears the cached info, running and previous pages, so the
        /// other getters create fresh instances afterwards. DetectPrinterErrorPage is kept.
        /// MainVMInstance must already be assigned, or setting FeedbackContext throws.
        /// </summary>
        public static TestRunning GetTestRunningPage()
        {
            PrinterOfflineInfoPage = null;
            DiagnosticRunningPage = null;
            PreviousPage = null;
            TestRunningPage = null;
            TestRunningPage = new TestRunning();
            CommonUtils.MainVMInstance.FeedbackContext = (int)FeedbackContextType.PrinterOfflineCheck;
            return TestRunningPage;
        }
        
        public static DetectPrinterError GetDetectPrinterErrorPage()
        {
            // Created on first use and reused until the field is set to null elsewhere in this
            // class or by other code.
            if (DetectPrinterErrorPage == null) { DetectPrinterErrorPage = new DetectPrinterError(); }
            return DetectPrinterErrorPage;
        }

        public static DiagnosticRunning GetDiagnosticRunningPage()
        {
            if (DiagnosticRunningPage == null) { DiagnosticRunningPage = new DiagnosticRunning(); }
            return DiagnosticRunningPage;
        }

        public static PrinterOfflineInfo GetPrinterOfflineInfoPage()
        {
            if (PrinterOfflineInfoPage == null) { PrinterOfflineInfoPage = new PrinterOfflineInfo(); }
            return PrinterOfflineInfoPage;
        }

        public static string GetTranslationFor(string translationKey)
        {
            return Translations.Instance.GetTranslationFromKey(translationKey);
        }

        /// <summary>
        /// The launcher is named without a folder, so the working directory is switched to the
        /// shared parent path just before the start. The launch does not wait for the process, and
        /// failures are only logged.
        /// </summary>
        public static void LoadWebPages(string launcherKey)
        {
            string currentDir = null;
            try
            {
                string launcherExe = "HPSALauncher.exe";
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Running {0} {1});", launcherExe, launcherKey),
                        DebugLog.IndentType.None);
                }

                ProcessStartInfo p = new ProcessStartInfo();
                p.FileName = launcherExe;
                p.Arguments = launcherKey;
                // Captured before the change. If reading it throws, currentDir stays null and
                // finally leaves the directory as it is.
                currentDir = Directory.GetCurrentDirectory();
                // The working directory is changed for the whole process and is put back in
                // finally, also when Process.Start throws.
                Directory.SetCurrentDirectory(HPSACommon.ParentPath);
                Process.Start(p);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in LoadWebPages(): " + e.Message, DebugLog.IndentType.None);
                }
            }
            finally
            {
                if (!String.IsNullOrEmpty(currentDir)) { Directory.SetCurrentDirectory(currentDir); }
            }
        }
        
        /// <summary>
        /// systemPath and programName are joined without a separator, so systemPath must end with
        /// one; "dir\" plus "tool.exe" gives "dir\tool.exe". With UseShellExecute false the file
        /// must be an executable, not a document or URL. Disposing the Process object only releases
        /// the handle; the started program keeps running.
        /// </summary>
        public static void StartProcess(String systemPath, String programName, String parameters = null)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(String.Format("Running StartProcess({0},{1});", systemPath + programName, parameters), DebugLog.IndentType.None);
                }
                using (Process myProcess = new Process())
                {
                    ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(systemPath + programName);
                    myProcessStartInfo.FileName = systemPath + programName;
                    if (parameters != null)
                    {
                        myProcessStartInfo.Arguments = parameters;
                    }
                    myProcessStartInfo.UseShellExecute = false;
                    myProcess.StartInfo = myProcessStartInfo;
                    myProcess.Start();
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in StartProcess(): " + e.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// The first tuple holds the command and sub-command, and the others hold key/value pairs.
        /// Only the keys are checked against the lists, not the values. An empty array throws on
        /// index 0, and that exception is caught and logged.
        /// </summary>
        public static void LaunchCustomProtocol( Tuple<String, String>[] customProtocolParameters)
        {
            try
            {
                // Ensure whitelist restrictions are met.
                if (!commandWhiteList.Contains(customProtocolParameters[0].Item1) ||
                    !subCommandWhiteList.Contains(customProtocolParameters[0].Item2))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Invalid custom protocol command or sub command.", DebugLog.IndentType.None);
                    }
                    return;
                }
                
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    if (!parameterWhiteList.Contains(customProtocolParameters[i].Item1))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Invalid custom protocol parameter.", DebugLog.IndentType.None);
                        }
                        return;
                    }
                }

                // Build properly formatted protocol, using colon forward thru constant vars.
                String customUrl = customProtocolParameters[0].Item1 + protocolSeparator + customProtocolParameters[0].Item2 + parameterSeparator;
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    // Build custom URL protocol string's parameter list
                    customUrl = customUrl + customProtocolParameters[i].Item1 + keyValueParEquals + customProtocolParameters[i].Item2;
                    if (i + 1 < customProtocolParameters.Length)
                    {
                        customUrl += keyValueParSeparator;
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Running LaunchCustomProtocol({0});", customUrl), DebugLog.IndentType.None);
                }

                // UseShellExecute true lets the shell open the URL with the handler registered for
                // its scheme; a plain process start could not run a URL.
                using (Process myProcess = new Process
                {
                    StartInfo = { FileName = customUrl, UseShellExecute = true }
                })
                {
                    myProcess.Start();
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in LaunchCustomProtocol(): " + e.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Walks up the logical Parent chain to the first element whose exact type is
        /// ScrollViewerLight; subclasses do not match. For example, offset 300 with delta 120
        /// (wheel up) scrolls to 180. Marking the event handled keeps inner controls from consuming
        /// it. If no match is found, the event is left alone.
        /// </summary>
        public static void HandlePreviewMouseWheelForInnerControls(DependencyObject controlParent, MouseWheelEventArgs e)
        {
            try
            {
                FrameworkElement Parent = controlParent as FrameworkElement;
                while (Parent != null && Parent.GetType() != typeof(ScrollViewerLight))
                {
                    Parent = Parent.Parent as FrameworkElement;
                }
                if (Parent != null && Parent.GetType() == typeof(ScrollViewerLight))
                {
                    ScrollViewer scv = (ScrollViewer)Parent;
                    scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            { 
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in HandlePreviewMouseWheelForInnerControls(): " + ex.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Chooses the folder name that RegisterLastRun uses in its registry path, depending on the
        /// suite version check.
        /// </summary>
        public static string GetHPPath()
        {
            if (HPSACommon.IsHPSA9OrHigher)
            { return "HP"; }
            return "MellaDor";
        }

        /// <summary>
        /// The class name is prefixed with the assembly name and a dot before the reflective call.
        /// Any failure leaves result null, so T must accept null, as the string and bool? callers
        /// here do.
        /// </summary>
        public static T InvokeHPFrameworkCommon<T>(String className, String methodName, Object arguments = null, Object classObject = null)
        {
            Object result = null;
            string currentDir = null;

            try
            {
                string frameworkCommonName = "HP.SupportFramework.Common";
                className = frameworkCommonName + "." + className;
                if (HPSACommon.IsHPSA9OrHigher)
                {
                    currentDir = Directory.GetCurrentDirectory();
                    // On HPSA 9 or higher the framework assemblies are resolved from the suite's
                    // folder, so the working directory moves there by its full path, which parallel
                    // calls can't stack, and is restored in finally.
                    Directory.SetCurrentDirectory(HPSACommon.ParentPath);
                }
                result = DynamicInvoke.Invoke(frameworkCommonName, className, methodName, arguments, classObject);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkCommon(): " + e.Message, DebugLog.IndentType.None); }
            }
            finally
            {
                // The directory is restored only when it was changed and captured, which matches
                // the condition used at entry.
                if (HPSACommon.IsHPSA9OrHigher && !String.IsNullOrEmpty(currentDir)) { Directory.SetCurrentDirectory(currentDir); }
            }

            return (T)result;
        }

        /// <summary>
        /// Same pattern as InvokeHPFrameworkCommon, aimed at the service manager assembly.
        /// currentDir starts empty, so finally restores nothing unless the directory was captured.
        /// </summary>
        public static T InvokeHPFrameworkServiceInterface<T>(String className, String methodName, Object arguments = null, Object classObject = null)
        {
            Object result = null;
            string currentDir = string.Empty;
            try
            {
                string frameworkCommonName = "HP.SupportFramework.ServiceManager";
                className = frameworkCommonName + "." + className;
                if (HPSACommon.IsHPSA9OrHigher)
                {
                    currentDir = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(HPSACommon.ParentPath);
                }
                result = DynamicInvoke.Invoke(frameworkCommonName, className, methodName, arguments, classObject);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkServiceInterface(): " + e.Message, DebugLog.IndentType.None); }
            }
            finally
            {
                if (HPSACommon.IsHPSA9OrHigher && !String.IsNullOrEmpty(currentDir)) { Directory.SetCurrentDirectory(currentDir); }
            }

            return (T)result;
        }

        /// <summary>
        /// Tracking is set before the send so the report carries the final statuses, and the
        /// registry write comes last. An exception in any step skips all later steps; for example,
        /// a null ReportingAgent stops it before RegisterLastRun.
        /// </summary>
        public static void onBeforeExitTasks()
        {
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Sending data report.", DebugLog.IndentType.None); }
                SetTrackingDataForPrinter();
                string sendError = ReportingAgent.SendReportData("ObvoFen", "0");
                if (DebugLog.IsDebug && !string.IsNullOrEmpty(sendError))
                {
                    DebugLog.LogDebugMessage("Data report sendError=" + sendError, DebugLog.IndentType.None);
                }
                if (PrinterOfflineCheckObj != null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Stop pending taks.", DebugLog.IndentType.None); }
                    PrinterOfflineCheckObj.ClearPendingTasks();
                }
                RegisterLastRun();
            }
            catch (System.Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in onBeforeExitTasks(): " + e.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// On first run it also records the four "First" statuses as NotDetected. The "Last"
        /// statuses come from PrinterOfflineCheckObj when one exists, and otherwise are
        /// NotDetected.
        /// </summary>
        private static void SetTrackingDataForPrinter()
        {
            if (DataReportingCheck.IsFirstRun)
            {
                ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterStatus, EPrinterStatus.NotDetected.ToString());
                ReportingAgent.AddTracking(DataReportingTrack.FirstAutomaticFirmwareUpdateStatus, EPrinterStatus.NotDetected.ToString());
                ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterDriverUpdateStatus, EPrinterStatus.NotDetected.ToString());
                ReportingAgent.AddTracking(DataReportingTrack.FirstWindowsUpdateStatus, EPrinterStatus.NotDetected.ToString());
            }

            string PrinterStatus = EPrinterStatus.NotDetected.ToString();
            string AutomaticFirmwareUpdateStatus = EPrinterStatus.NotDetected.ToString();
            string PrinterDriverStatus = EPrinterStatus.NotDetected.ToString();
            string WindowsUpdateStatus = EPrinterStatus.NotDetected.ToString();

            if (PrinterOfflineCheckObj != null)
            {
                PrinterStatus = PrinterOfflineCheckObj.PrinterStatus.ToString();
                AutomaticFirmwareUpdateStatus = PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus.ToString();
                PrinterDriverStatus = PrinterOfflineCheckObj.PrinterDriverStatus.ToString();
                WindowsUpdateStatus = PrinterOfflineCheckObj.WindowsUpdateStatus.ToString();
            }

            ReportingAgent.AddTracking(DataReportingTrack.LastPrinterStatus, PrinterStatus);
            ReportingAgent.AddTracking(DataReportingTrack.LastAutomaticFirmwareUpdateStatus, AutomaticFirmwareUpdateStatus);
            ReportingAgent.AddTracking(DataReportingTrack.LastPrinterDriverUpdateStatus, PrinterDriverStatus);
            ReportingAgent.AddTracking(DataReportingTrack.LastWindowsUpdateStatus, WindowsUpdateStatus);
        }

        public static void RegisterLastRun()
        {
            try
            {
                // The path is assembled from the 64-bit path segment and the folder name from
                // GetHPPath, under HKEY_LOCAL_MACHINE.
                string path = HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();
                string regKey = "SOFTWARE\\" + path + "\\HPActiveSupport\\Resources\\ObvoFen";
                // Opened for writing. If the key does not exist, OpenSubKey returns null, SetValue
                // then throws, and the exception is caught and logged, so nothing is written.
                using (RegistryKey keyRun = Registry.LocalMachine.OpenSubKey(regKey, true))
                {
                    // The "s" format gives UTC time as yyyy-MM-ddTHH:mm:ss, and "Z" is appended to
                    // mark it as UTC.
                    string lastRun = DateTime.UtcNow.ToString("s") + "Z";
                    keyRun.SetValue("LastRun", lastRun, RegistryValueKind.String);
                    int overAllResult = 0;
                    keyRun.SetValue("OverallResult", overAllResult, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in RegisterLastRun(): " + e.Message, DebugLog.IndentType.None); }
            }
        }

        public static bool IsBidirectionalLanguage()
        {
            // A failed framework call yields null, which is treated as false.
            bool? isBidirectionalLanguage = InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsBidirectionalLanguage", null, null);
            if (isBidirectionalLanguage != null)
            {
                return isBidirectionalLanguage == true;
            }

            return false;
        }

        internal static void SetFlowDirection(ContentControl contentControl)
        {
            // This only switches a control to right-to-left; it never sets LeftToRight back.
            if (CommonUtils.IsBidirectionalLanguage())
            {
                contentControl.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Tries the local image file first, when it exists, then the image URI. If neither gives an
        /// image, it asks the web service once for a file and retries; on that second attempt it
        /// falls back to the built-in placeholder.
        /// </summary>
        internal static BitmapImage GetPrinterImage(bool isRecall = false)
        {
            BitmapImage bi = null;
            try
            {
                if (CurrentPrinterDevice != null)
                {
                    // File.Exists returns false for a null or empty path instead of throwing, so a
                    // device without an image file falls through to the URI.
                    if (File.Exists(CurrentPrinterDevice.ImageFile))
                    {
                        // An invalid path or URI throws into the catch below, leaving bi null so
                        // the fallback in finally runs.
                        bi = new BitmapImage(new Uri(CurrentPrinterDevice.ImageFile, UriKind.Absolute));
                    }
                    if (bi == null && !String.IsNullOrEmpty(CurrentPrinterDevice.ImageUri))
                    {
                        bi = new BitmapImage(new Uri(CurrentPrinterDevice.ImageUri, UriKind.Absolute));
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetPrinterImage(): " + ex.Message, DebugLog.IndentType.None); }
            }
            finally
            {
                if (bi == null)
                {
                    if (!isRecall)
                    {
                        // The static field is passed by ref so the web service can replace the
                        // device or fill its image fields. The recursive call with true allows
                        // only one retry. If CurrentPrinterDevice is null, the retry returns the
                        // placeholder.
                        ProductWebService.GetProductImageFileFromPIDS(ref CommonUtils.CurrentPrinterDevice);
                        bi = GetPrinterImage(true);
                    }
                    else
                    {
                        // A relative URI that points to the image bundled with the application,
                        // which is used when no printer image loads.
                        bi = new BitmapImage(new Uri("/Resources/Images/NoPrinterImage.png", UriKind.Relative));
                    }
                }
            }
            return bi;
        }
    }
}
