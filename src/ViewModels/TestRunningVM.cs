/*
 * Runs printer detection once, just after this view model is built, and then moves to the next
 * page. The constructor hides two main-window elements and starts a one-shot timer. The timer's
 * tick starts a BackgroundWorker. The worker reads the serial number from the command line, looks
 * up the matching device, refreshes its status and records tracking data. When the worker
 * finishes, the shared CommonUtils.CurrentPrinterDevice decides where to go: a null device leads
 * to the error page with the hidden elements shown again, and any other value leads to the
 * diagnostic page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Models;

namespace ObvoFen.ViewModels
{
    public class TestRunningVM : ViewModelBase
    {
        /// <summary>
        /// Assigned on the worker thread each time detection runs with a serial number, and read
        /// only inside runDetectPrinter.
        /// </summary>
        private PrinterDeviceHandler PrinterDeviceHandler = null;
        /// <summary>
        /// The 1 ms interval defers detection until the dispatcher handles the tick, which happens
        /// after the constructor has returned.
        /// </summary>
        private DispatcherTimer testTimer = new DispatcherTimer();
        public TestRunningVM()
        {
            try
            {
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += OnTestTimer;

                // Skipped in the designer, so the designer neither changes the main view model nor
                // starts detection.
                if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    CommonUtils.MainVMInstance.DockPanelVisibility = Visibility.Collapsed;
                    CommonUtils.MainVMInstance.PSDrButtonVisibility = Visibility.Collapsed;
                    testTimer.Start();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in TestRunningVM(): {ex.Message}");
                }
            }
        }

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopping the timer first makes it one-shot; without this, a new worker would
                // start on every tick.
                testTimer.Stop();
                BackgroundWorker detectPrinterRunner = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true
                };
                detectPrinterRunner.DoWork += runDetectPrinter;
                detectPrinterRunner.WorkerReportsProgress = true;
                // Navigation happens on completion. Exceptions in runDetectPrinter are caught
                // there, so completion still fires, possibly with CurrentPrinterDevice left null.
                detectPrinterRunner.RunWorkerCompleted += detectPrinterRunner_RunWorkerCompleted;
                detectPrinterRunner.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in OnTestTimer(): {ex.Message}");
                }
            }
        }

        private void runDetectPrinter(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"runDetectPrinter");
                }

                // A null or whitespace-only serial number skips detection, and the shared device
                // is passed to tracking unchanged.
                string targetSerialNumber = CommandLineParser.PrinterSerialNumber?.Trim();

                if (!string.IsNullOrEmpty(targetSerialNumber))
                {
                    PrinterDeviceHandler = new PrinterDeviceHandler();
                    // The device is cleared before the lookup, so a missing device or a thrown
                    // exception leaves null, which the completion handler treats as no printer.
                    CommonUtils.CurrentPrinterDevice = null;
                    if (PrinterDeviceHandler?.HPPrinterDetected ?? false)
                    {
                        CommonUtils.CurrentPrinterDevice = PrinterDeviceHandler.GetPrinterDevice(targetSerialNumber);
                        if (CommonUtils.CurrentPrinterDevice != null)
                        {
                            // update printer status here with updateStatus()
                            CommonUtils.CurrentPrinterDevice.UpdateStatus();
                        }
                    }                    
                }

                // Runs whether or not detection took place, so every run records tracking data.
                SetTrackingDataForPrinter(CommonUtils.CurrentPrinterDevice);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"runDetectPrinter exception: {ex.Message}");
                }
            }
        }

        private void detectPrinterRunner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"detectPrinterRunner_RunWorkerCompleted");
                }

                // RunWorkerCompleted is raised through the synchronization context captured when
                // the worker started, which is the dispatcher thread of the timer tick.
                // CurrentDispatcher is therefore that thread's dispatcher, and Invoke runs the
                // lambda there.
                Dispatcher.CurrentDispatcher.Invoke(new Action(() => {
                    // Null covers three cases: no serial number, no detected printer, or a failure
                    // during detection. The error page restores the dock panel and button that the
                    // constructor hid.
                    if (CommonUtils.CurrentPrinterDevice == null)
                    {
                        Navigator.NavigateToUserControl(CommonUtils.GetDetectPrinterErrorPage());
                        CommonUtils.MainVMInstance.DockPanelVisibility = Visibility.Visible;
                        CommonUtils.MainVMInstance.PSDrButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Navigator.NavigateToUserControl(CommonUtils.GetDiagnosticRunningPage());
                    }
                }));
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in detectPrinterRunner_RunWorkerCompleted(): {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Records one set of tracking entries per detection run. Without a device, every status is
        /// tracked as not detected and the product number as "NotDetected". With a device, its
        /// printer status and automatic firmware update state are mapped to tracks. First-run
        /// entries are added only while DataReportingCheck.IsFirstRun is true, and this class never
        /// clears that flag.
        /// </summary>
        private void SetTrackingDataForPrinter(PrinterDevice printerDevice)
        {            
            if (printerDevice == null)
            {
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.NoPrinterDetected);
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.PrinterStatusNotDetected);
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.AutomaticFirmwareUpdateStatusNotDetected);
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.PrinterDriverStatusNotDetected);
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.WindowsUpdateStatusNotDetected);

                if (DataReportingCheck.IsFirstRun)
                {
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterStatus, EPrinterStatus.NotDetected.ToString());
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstAutomaticFirmwareUpdateStatus, EPrinterStatus.NotDetected.ToString());
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterDriverUpdateStatus, EPrinterStatus.NotDetected.ToString());
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstWindowsUpdateStatus, EPrinterStatus.NotDetected.ToString());
                }
                
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.ProductNumber, "NotDetected");
            }
            else
            {
                // Any status other than NotDetected or Offline counts as online. For example,
                // Offline yields PrinterStatusOffline.
                DataReportingTrack status = printerDevice.Status == EPrinterStatus.NotDetected ? DataReportingTrack.PrinterStatusNotDetected : 
                    printerDevice.Status == EPrinterStatus.Offline ? DataReportingTrack.PrinterStatusOffline : DataReportingTrack.PrinterStatusOnline;
                CommonUtils.ReportingAgent.AddTracking(status);

                // Same pattern: Disabled maps to Off, NotDetected to NotDetected, and every other
                // value to On.
                DataReportingTrack autoFW = printerDevice.AutomaticFirmwareUpdateStatus == EAutoFirmwareUpdateStatus.NotDetected ? DataReportingTrack.AutomaticFirmwareUpdateStatusNotDetected :
                    printerDevice.AutomaticFirmwareUpdateStatus == EAutoFirmwareUpdateStatus.Disabled ? DataReportingTrack.AutomaticFirmwareUpdateStatusOff : DataReportingTrack.AutomaticFirmwareUpdateStatusOn;
                CommonUtils.ReportingAgent.AddTracking(autoFW);

                if (DataReportingCheck.IsFirstRun)
                {
                    // When a device is found, only the printer status and firmware status get
                    // first-run values. The driver and Windows update first-run tracks are written
                    // only when no device is found.
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterStatus, printerDevice.Status.ToString());
                    CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstAutomaticFirmwareUpdateStatus, printerDevice.AutomaticFirmwareUpdateStatus.ToString());
                }

                // The product number is taken from the device as is.
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.ProductNumber, printerDevice.ProductNumber);
            }     
        }
    }
}
