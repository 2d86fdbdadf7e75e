/*
 * Backs the printer status screen. Its properties are computed on every read from the shared
 * printer check object and the current device on CommonUtils, turning enum states into translated
 * text, color strings, visibilities and button enablement. Text lookups index static string arrays
 * by the numeric enum value, so those arrays must follow the enums' order. The constructor wires
 * four RelayCommands to handlers that open the PSDr overlay, toggle automatic firmware update,
 * launch a custom protocol or open Windows Update, and most of them record a tracking event. Apart
 * from a cached printer image, the firmware toggle flag is the only state kept here.
 */
using ObvoFen.Models;
using ObvoFen.Views.UserControls;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace ObvoFen.ViewModels
{
    public class PrinterStatusVM : ViewModelBase
    {
        #region Commands

        /// <summary>
        /// Each command is assigned once in the constructor. The setters raise no change
        /// notification, so a command replaced later would not reach controls that are already
        /// bound.
        /// </summary>
        private ICommand _PSDrLauncherCommand;
        public ICommand PSDrLauncherCommand
        {
            get {
                return _PSDrLauncherCommand;
            }
            set {
                _PSDrLauncherCommand = value;
            }
        }
        
        private ICommand _AutoFirmwareUpdateCommand;
        public ICommand AutoFirmwareUpdateCommand
        {
            get {
                return _AutoFirmwareUpdateCommand;
            }
            set {
                _AutoFirmwareUpdateCommand = value;
            }
        }
        
        private ICommand _PrinterDriverStatusCommand;
        public ICommand PrinterDriverStatusCommand
        {
            get {
                return _PrinterDriverStatusCommand;
            }
            set {
                _PrinterDriverStatusCommand = value;
            }
        }
        
        private ICommand _WindowsUpdateStatusCommand;
        public ICommand WindowsUpdateStatusCommand
        {
            get {
                return _WindowsUpdateStatusCommand;
            }
            set {
                _WindowsUpdateStatusCommand = value;
            }
        }
        
        /// <summary>
        /// Opens the main view model's PSDr overlay with a new content control and the translated
        /// running header. Unlike the other handlers, it records no tracking event.
        /// </summary>
        public void HandlePSDrLauncherCommand(object param)
        {
            try {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("PSDr launcher button clicked", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                Models.CommonUtils.MainVMInstance.ShowPSDrRunningOverlay(new PSDrRunningContent(), Models.CommonUtils.GetTranslationFor("POC_Running_PSDr"));
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandlePSDrLauncherCommand(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        public void HandleAutoFirmwareUpdateCommand(object param)
        {
            try {
                // The tracking event is chosen from the state before the toggle and is recorded
                // before the change is attempted, so it is logged even when the change fails.
                // Example: with automatic update currently on, the disable event is recorded and
                // newStatus becomes false.
                DataReportingTrack eTracking = IsAutoFirmwareUpdateEnabled ? DataReportingTrack.DisableFirmwareUpdateNow : DataReportingTrack.EnableFirmwareUpdateAutomatic;
                CommonUtils.ReportingAgent.AddTracking(eTracking, true);
                
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Auto firmware update button clicked", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                // The wait cursor covers the blocking EnableAutomaticFirmwareUpdate call on the
                // calling thread. If that call throws, the catch below restores the arrow cursor.
                SetCursor(Cursors.Wait);
                var newStatus = !IsAutoFirmwareUpdateEnabled;
                // Blocks the calling thread until the check object reports whether the setting
                // changed.
                EAutoFirmwareStatusChangedResult result = Models.CommonUtils.PrinterOfflineCheckObj.EnableAutomaticFirmwareUpdate(newStatus);
                SetCursor(Cursors.Arrow);
                
                // Only a Changed result updates the local flag, and its setter raises its own
                // notification. The other names raised here ask the view to re-read getters that
                // take their values from the check object rather than from the flag.
                if (result == EAutoFirmwareStatusChangedResult.Changed) {
                    IsAutoFirmwareUpdateEnabled = newStatus;
                    OnPropertyChanged("EnableFirmwareUpdateButton");
                    OnPropertyChanged("AutomaticFirmwareUpdateStatus");
                    OnPropertyChanged("AutomaticFirmwareRecommendation");
                    OnPropertyChanged("AutoFirmwareUpdateStatusColor");
                    OnPropertyChanged("AutomaticFirmwareRecommendationColor");
                } else {
                    
                    var messages = new string[] { 
                        "",
                        Models.CommonUtils.GetTranslationFor("POC_Error"),
                        Models.CommonUtils.GetTranslationFor("POC_NotIdle"),
                        Models.CommonUtils.GetTranslationFor("POC_Timeout") };
                    
                    // The title and main message are fixed. Only the detail text varies with the
                    // result.
                    string title = Models.CommonUtils.GetTranslationFor("POC_ErrorTitle");
                    string message = Models.CommonUtils.GetTranslationFor("POC_AutofirmwareUpdateStatusChangeMessage");
                    // The messages array is indexed by the numeric value of the result. Index 0 is
                    // the empty string, and it is never shown here because Changed is handled
                    // above. Indexes 1 to 3 pair with the error, not-idle and timeout texts, so if
                    // the enum is reordered or extended, this array has to change with it.
                    string other = messages[(int)result];
                    // Shows the failure in a message overlay. The local flag is left as it was, so
                    // the next click attempts the same change again.
                    Models.CommonUtils.MainVMInstance.ShowMessageOverlay(new AutoFirmwareUpdateStatusChangeErrorContent(), title, message, other);
                }
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleAutoFirmwareUpdateCommand(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                SetCursor(Cursors.Arrow);
            } 
        }
        
        /// <summary>
        /// Sets the main window cursor through the current thread's dispatcher, and on the UI
        /// thread Invoke runs the lambda at once. Failures, such as there being no main window, are
        /// logged and swallowed, so a cursor problem never escapes to the handler.
        /// </summary>
        private void SetCursor(Cursor cursorType)
        {
            try {
                Dispatcher.CurrentDispatcher.Invoke(() => Application.Current.MainWindow.Cursor = cursorType);
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in SetCursor(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        public void HandlePrinterDriverStatusCommand(object param)
        {
            try {
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.PrinterDriverStatusButton, true);
                
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Printer driver status button clicked", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                // Passes three key/value pairs to the custom protocol launcher. One of them is the
                // current device's SerialNumber, not the FullSerialNumber that the SerialNumber
                // property shows. With no current device, reading SerialNumber throws before
                // anything is launched, and the catch logs it.
                CommonUtils.LaunchCustomProtocol(new[] {
                                                 new Tuple<string, string>("HPSupportAssistant", "Updates"),
                                                 new Tuple<string, string>("Device", Models.CommonUtils.CurrentPrinterDevice.SerialNumber),
                                                 new Tuple<string, string>("LaunchPoint", "70")
                                             });
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandlePrinterDriverStatusCommand(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        public void HandleWindowsUpdateStatusCommand(object param)
        {
            try {
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.WindowsUpdateStatusButton, true);
                
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Windows update status button clicked", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                // Opens the Windows Update page of Control Panel by running control.exe from the
                // system directory with its canonical name argument.
                CommonUtils.StartProcess(Environment.SystemDirectory, "\\control.exe", "/name Microsoft.WindowsUpdate");
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleWindowsUpdateStatusCommand(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }

        #endregion

        #region Dynamic Properties

        /// <summary>
        /// The PSDr message and button are shown whenever the printer is not reported online,
        /// including when no check object exists, which reads as Unknown. ShowPrinterOnlineMessage
        /// uses the opposite branch of the same test, so exactly one of the two is visible for any
        /// given state.
        /// </summary>
        public Visibility ShowPSDrMessageAndButton
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.PrinterStatus ?? EPrinterStatus.Unknown) == EPrinterStatus.Online) {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            }
        }
        
        public Visibility ShowPrinterOnlineMessage
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.PrinterStatus ?? EPrinterStatus.Unknown) == EPrinterStatus.Online) {
                    return Visibility.Visible;
                } else {
                    return Visibility.Collapsed;
                }
            }
        }
        
        BitmapImage _printerImage;
        /// <summary>
        /// Loaded lazily on first read and cached for the life of this view model. A null result is
        /// not cached, so the next read tries again.
        /// </summary>
        public BitmapImage PrinterImage
        {
            get {
                if (_printerImage == null) {
                    _printerImage = CommonUtils.GetPrinterImage(false);
                }
                return _printerImage;
            }
        }
        
        /// <summary>
        /// Enabled when there is no check object or when the printer is in any state other than
        /// online, which matches ShowPSDrMessageAndButton.
        /// </summary>
        public bool EnablePSDrButton
        {
            get {
                var printerOfflineCheck = Models.CommonUtils.PrinterOfflineCheckObj;
                if (printerOfflineCheck == null) {
                    return true;
                }
                
                return printerOfflineCheck.PrinterStatus != EPrinterStatus.Online;
            }
        }
        
        /// <summary>
        /// Disabled only when the firmware update status is NotDetected. A missing check object
        /// leaves the button enabled, while the flag below starts false in that case.
        /// </summary>
        public bool EnableFirmwareUpdateButton
        {
            get {
                var printerOfflineCheck = Models.CommonUtils.PrinterOfflineCheckObj;
                if (printerOfflineCheck == null) {
                    return true;
                }
                return printerOfflineCheck.AutomaticFirmwareUpdateStatus != EAutoFirmwareUpdateStatus.NotDetected;
            }
        }
        
        /// <summary>
        /// Snapshot taken when each instance is constructed: true only if a check object exists and
        /// reports Enabled. Later changes on the check object do not reach this flag; only the
        /// toggle handler updates it, after a Changed result.
        /// </summary>
        private bool _IsAutoFirmwareUpdateEnabled = (Models.CommonUtils.PrinterOfflineCheckObj?.AutomaticFirmwareUpdateStatus ?? EAutoFirmwareUpdateStatus.NotDetected) == EAutoFirmwareUpdateStatus.Enabled;
        public bool IsAutoFirmwareUpdateEnabled
        {
            get {
                return _IsAutoFirmwareUpdateEnabled;
            }
            set {
                _IsAutoFirmwareUpdateEnabled = value;
                OnPropertyChanged("IsAutoFirmwareUpdateEnabled");
            }
        }
        
        /// <summary>
        /// Always enabled, whatever the printer state.
        /// </summary>
        public bool EnablePrinterDriverStatusButton
        {
            get {
                return true;
            }
        }
        
        /// <summary>
        /// Unlike the other buttons, this one is disabled when the check object is missing. It is
        /// enabled only when Windows Update is reported as NotUpdated.
        /// </summary>
        public bool EnableWindowsUpdateStatusButton
        {
            get {
                var printerOfflineCheck = Models.CommonUtils.PrinterOfflineCheckObj;
                if (printerOfflineCheck == null) {
                    return false;
                }
                
                return printerOfflineCheck.WindowsUpdateStatus == EWindowsUpdateStatus.NotUpdated;
            }
        }
        
        /// <summary>
        /// The device fields fall back to the translated not-detected text when there is no current
        /// device. A device whose field is null returns that null unchanged.
        /// </summary>
        public string PrinterName
        {
            get {
                if (Models.CommonUtils.CurrentPrinterDevice == null) {
                    return _NotDetected;
                }
                return Models.CommonUtils.CurrentPrinterDevice.Name;
            }
        }
        
        public string ProductNumber
        {
            get {
                if (Models.CommonUtils.CurrentPrinterDevice == null) {
                    return _NotDetected;
                }
                return Models.CommonUtils.CurrentPrinterDevice.ProductNumber;
            }
        }
        
        public string SerialNumber
        {
            get {
                if (Models.CommonUtils.CurrentPrinterDevice == null) {
                    return _NotDetected;
                }
                return Models.CommonUtils.CurrentPrinterDevice.FullSerialNumber;
            }
        }
        
        /// <summary>
        /// Translations are read once, when the type is first used, so a later language change is
        /// not reflected here. Static initializers run in textual order, so the arrays below must
        /// stay after the strings they hold, or they would capture nulls.
        /// </summary>
        static string _NotDetected = CommonUtils.GetTranslationFor("POC_NotDetected");
        static string _Online = CommonUtils.GetTranslationFor("POC_Online");
        static string _Offline = CommonUtils.GetTranslationFor("POC_Offline");
        static string _Updated = CommonUtils.GetTranslationFor("POC_Updated");
        static string _NotUpdated = CommonUtils.GetTranslationFor("POC_NotUpdated");
        static string _Enabled = CommonUtils.GetTranslationFor("POC_Enabled");
        static string _NotEnabled = CommonUtils.GetTranslationFor("POC_NotEnabled");
        static string _NotRecommended = CommonUtils.GetTranslationFor("POC_NotRecommended");
        /// <summary>
        /// Each array is indexed by the numeric value of its enum, with entries 0, 1 and 2 matching
        /// the enum's first three values. Example: a printer status with value 1 reads the second
        /// entry, _Offline.
        /// </summary>
        static string[] _PrinterStatus = new string[] { _Online, _Offline, _NotDetected };
        static string[] _AutoFirmwareUpdateStatus = new string[] { _Enabled, _NotEnabled, _NotDetected };
        static string[] _PrinterDriverStatus = new string[] { _Updated, _NotUpdated, _NotDetected };
        static string[] _WindowsUpdateStatus = new string[] { _Updated, _NotUpdated, _NotDetected };
        /// <summary>
        /// Recommendation text appears only for value 1, the same slot that reads _NotEnabled in
        /// _AutoFirmwareUpdateStatus. Values 0 and 2 give an empty string.
        /// </summary>
        static string[] _AutoFirmwareRecommendation = new string[] { "", _NotRecommended, "" };
        
        /// <summary>
        /// Returns the not-detected text when no check object exists. A status value outside the
        /// array's range throws IndexOutOfRangeException, which is logged, and the getter still
        /// returns the not-detected text.
        /// </summary>
        public string Status
        {
            get {
                string text = _NotDetected;
                try {
                    if (Models.CommonUtils.PrinterOfflineCheckObj != null) {
                        var status = Models.CommonUtils.PrinterOfflineCheckObj.PrinterStatus;
                        text = _PrinterStatus[(int)status];
                    }
                } catch (Exception ex) {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in Status(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return text;
            }
        }
        
        /// <summary>
        /// Returns the first color string only when the printer is online. Offline, unknown and a
        /// missing check object all get the second.
        /// </summary>
        public string StatusColor
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.PrinterStatus ?? EPrinterStatus.Unknown) == EPrinterStatus.Online) {
                    return "#0096d6";
                } else {
                    return "#bf2026";
                }
            }
        }
        
        /// <summary>
        /// The three other status colors follow the same pattern: the first color string for the
        /// good state, and a grey one for every other state or a missing check object.
        /// </summary>
        public string AutoFirmwareUpdateStatusColor
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.AutomaticFirmwareUpdateStatus ?? EAutoFirmwareUpdateStatus.NotDetected) == EAutoFirmwareUpdateStatus.Enabled) {
                    return "#0096d6";
                } else {
                    return "#666666";
                }
            }
        }
        
        public string PrinterDriverStatusColor
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.PrinterDriverStatus ?? EPrinterDriverStatus.NotDetected) == EPrinterDriverStatus.Updated) {
                    return "#0096d6";
                } else {
                    return "#666666";
                }
            }
        }
        
        public string WindowsUpdateStatusColor
        {
            get {
                if ((Models.CommonUtils.PrinterOfflineCheckObj?.WindowsUpdateStatus ?? EWindowsUpdateStatus.NotDetected) == EWindowsUpdateStatus.Updated) {
                    return "#0096d6";
                } else {
                    return "#666666";
                }
            }
        }
        
        /// <summary>
        /// Falls back to the not-detected text only when no check object exists or the lookup
        /// throws. A detected status with value 0 or 2 yields an empty string instead.
        /// </summary>
        public string AutomaticFirmwareRecommendation
        {
            get {
                string text = _NotDetected;
                try {
                    if (Models.CommonUtils.PrinterOfflineCheckObj != null) {
                        var status = Models.CommonUtils.PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus;
                        text = _AutoFirmwareRecommendation[(int)status];
                    }
                } catch (Exception ex) {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in AutomaticFirmwareRecommendation(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return text;
            }
        }
        
        /// <summary>
        /// Uses the same lookup and fallback as Status, over _AutoFirmwareUpdateStatus.
        /// </summary>
        public string AutomaticFirmwareUpdateStatus
        {
            get {
                string text = _NotDetected;
                try {
                    if (Models.CommonUtils.PrinterOfflineCheckObj != null) {
                        var status = Models.CommonUtils.PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus;
                        text = _AutoFirmwareUpdateStatus[(int)status];
                    }
                } catch (Exception ex) {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in AutomaticFirmwareUpdateStatus(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return text;
            }
        }
        
        /// <summary>
        /// _PrinterDriverStatus and _WindowsUpdateStatus hold the same three texts but are indexed
        /// by different enums, so each follows its own enum's order.
        /// </summary>
        public string PrinterDriverStatus
        {
            get {
                string text = _NotDetected;
                try {
                    if (Models.CommonUtils.PrinterOfflineCheckObj != null) {
                        var status = Models.CommonUtils.PrinterOfflineCheckObj.PrinterDriverStatus;
                        text = _PrinterDriverStatus[(int)status];
                    }
                } catch (Exception ex) {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in PrinterDriverStatus(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return text;
            }
        }
        
        public string WindowsUpdateStatus
        {
            get {
                string text = _NotDetected;
                try {
                    if (Models.CommonUtils.PrinterOfflineCheckObj != null) {
                        var status = Models.CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus;
                        text = _WindowsUpdateStatus[(int)status];
                    }
                } catch (Exception ex) {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in WindowsUpdateStatus(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return text;
            }
        }

        #endregion
        
        /// <summary>
        /// In silent mode the constructor asks the application to shut down with exit code 0 and
        /// leaves every command null. Otherwise it binds each command to its handler. Shutdown
        /// returns to the caller, so construction still completes.
        /// </summary>
        public PrinterStatusVM()
        {
            if (CommandLineParser.IsSilentMode) {
                Application.Current.Shutdown(0);
            } else {
                
                PSDrLauncherCommand = new RelayCommand(new Action<object>(HandlePSDrLauncherCommand));
                AutoFirmwareUpdateCommand = new RelayCommand(new Action<object>(HandleAutoFirmwareUpdateCommand));
                PrinterDriverStatusCommand = new RelayCommand(new Action<object>(HandlePrinterDriverStatusCommand));
                WindowsUpdateStatusCommand = new RelayCommand(new Action<object>(HandleWindowsUpdateStatusCommand));
            }
        }
    }
}
