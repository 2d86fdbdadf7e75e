/*
 * Drives the page shown while the printer offline check runs. The constructor hides the main dock
 * panel and the PSDr button and starts a one-shot timer. The timer's tick fills in the printer
 * name and image, then starts a background worker that creates or resets the shared offline check
 * object and runs its scan. When the worker completes, the handler navigates to the offline info
 * page, shows the hidden controls again, records tracking data from the scan's driver and Windows
 * update statuses, and clears the first-run flag.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Security.Policy;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using ObvoFen.Models;
using ObvoFen.Properties;
using ObvoFen.Views.Controls;
using UI = IXVEVO.SupportFramework.UI.ViewModel;
using Util = IXVEVO.SupportFramework.Common.Utilities;


namespace ObvoFen.ViewModels
{
    /// <summary>
    /// View model for the page shown while the printer offline check is running
    /// </summary>
    public class DiagnosticRunningVM : UI.ViewModelBase
    {        
        private string _PrinterModel;
        private System.Windows.Media.Imaging.BitmapImage _PrinterImage;
        /// <summary>
        /// One-shot timer: the tick handler stops it first, so the check is started once per view
        /// model.
        /// </summary>
        DispatcherTimer testTimer = new System.Windows.Threading.DispatcherTimer();

        #region Constructor
        public DiagnosticRunningVM()
        {
            try
            {
                // A one millisecond interval lets the constructor return first; the tick then runs
                // on the dispatcher soon after, so the printer details and the scan start outside
                // the constructor.
                testTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
                testTimer.Tick += new EventHandler(OnTestTimer);

                // Skipped in the designer, so the designer neither changes the main view model nor
                // starts the scan.
                if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    CommonUtils.MainVMInstance.DockPanelVisibility = System.Windows.Visibility.Collapsed;
                    CommonUtils.MainVMInstance.PSDrButtonVisibility = System.Windows.Visibility.Collapsed; //disallow PSdr while Printer Offline Check is running
                    testTimer.Start();
                }
            }
            catch (Exception ex)
            {
                if (Util.DebugLog.IsDebug)
                {
                    Util.DebugLog.LogDebugMessage("Exception in DiagnosticRunningVM(): " + ex.Message, Util.DebugLog.IndentType.None);
                }
            }
        }
        #endregion

        private void OnTestTimer(object sender, EventArgs e)
        {
            try
            {
                // Stopped before anything else so the tick does not repeat, even if a later step
                // throws.
                testTimer.Stop();
                // With no current device, the model text and image stay empty, but the scan still
                // starts.
                if (CommonUtils.CurrentPrinterDevice != null)
                {
                    // For example, a device named Printer A with product number P1 is shown as
                    // "Printer A [P1]".
                    PrinterModel = CommonUtils.CurrentPrinterDevice.Name + " [" + CommonUtils.CurrentPrinterDevice.ProductNumber + "]";
                    SetDisplayImage();
                }
                // The scan runs on a worker thread, so the dispatcher thread is not blocked while
                // it runs.
                BackgroundWorker printerOfflineCheckRunner = new BackgroundWorker() { WorkerSupportsCancellation = true };
                printerOfflineCheckRunner.DoWork += new DoWorkEventHandler(runPrinterOfflineCheck);
                printerOfflineCheckRunner.WorkerReportsProgress = true;
                printerOfflineCheckRunner.RunWorkerCompleted += new RunWorkerCompletedEventHandler(printerOfflineCheckRunner_RunWorkerCompleted);
                printerOfflineCheckRunner.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OnTestTimer(): " + ex.Message, DebugLog.IndentType.None);   
                }
            }
        }

        private void runPrinterOfflineCheck(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runPrinterOfflineCheck", DebugLog.IndentType.None);
                }
                // The check object is shared through CommonUtils: the first run creates it, and
                // later runs reuse it after calling ResetInternalData.
                if (CommonUtils.PrinterOfflineCheckObj == null)
                {
                    CommonUtils.PrinterOfflineCheckObj = new PrinterOfflineDiag();
                }
                else
                {
                    CommonUtils.PrinterOfflineCheckObj.ResetInternalData();
                }

                CommonUtils.PrinterOfflineCheckObj.RunScan();
            }
            catch (Exception ex)
            {
                // The exception is caught here, so the worker still completes normally. The
                // completion handler then navigates to the info page even when the scan failed.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("runPrinterOfflineCheck exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Handle the Main UI control transitions.
        /// </summary>
        ///
        private void printerOfflineCheckRunner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("printerOfflineCheckRunner_RunWorkerCompleted", DebugLog.IndentType.None);
                }
                // The worker was started from the timer tick on the dispatcher thread, so the
                // completion event is raised there and CurrentDispatcher is that thread's
                // dispatcher.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    Navigator.NavigateToUserControl(CommonUtils.GetPrinterOfflineInfoPage());
                    CommonUtils.MainVMInstance.DockPanelVisibility = System.Windows.Visibility.Visible;
                    CommonUtils.MainVMInstance.PSDrButtonVisibility = System.Windows.Visibility.Visible;
                    // Runs before the first-run flag is cleared on the next line; in the other
                    // order the first-run tracking entries would never be added.
                    SetTrackingDataForPrinter();
                    DataReportingCheck.IsFirstRun = false;
                });
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in printerOfflineCheckRunner_RunWorkerCompleted(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// This method will add tracking events to see how many users we are detecting with driver and OS issues.
        /// </summary>
        private void SetTrackingDataForPrinter()
        {
            // Defaults used when no check object exists: both tracking events then report
            // NotDetected.
            string printerDriverDetectedStatusToSend = "NotDetected";
            string windowsUpdateDetectedStatusToSend = "NotDetected";
            DataReportingTrack printerDriverDetectedStatus = DataReportingTrack.PrinterDriverStatusNotDetected;
            DataReportingTrack windowsUpdateDetectedStatus = DataReportingTrack.WindowsUpdateStatusNotDetected;
            if (CommonUtils.PrinterOfflineCheckObj != null)
            {
                printerDriverDetectedStatusToSend = CommonUtils.PrinterOfflineCheckObj.PrinterDriverStatus.ToString();
                windowsUpdateDetectedStatusToSend = CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus.ToString();

                // Each status maps to one tracking value: NotUpdated and Unknown map to their own
                // entries, and any other status counts as updated.
                printerDriverDetectedStatus = (CommonUtils.PrinterOfflineCheckObj.PrinterDriverStatus == EPrinterDriverStatus.NotUpdated) ? DataReportingTrack.PrinterDriverStatusDetectedNotUpdated :
                                                ((CommonUtils.PrinterOfflineCheckObj.PrinterDriverStatus == EPrinterDriverStatus.Unknown) ? DataReportingTrack.PrinterDriverStatusDetectedUnknown :
                                                DataReportingTrack.PrinterDriverStatusDetectedUpdated);
                windowsUpdateDetectedStatus = (CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus == EWindowsUpdateStatus.NotUpdated) ? DataReportingTrack.WindowsUpdateStatusDetectedNotUpdated :
                                                ((CommonUtils.PrinterOfflineCheckObj.WindowsUpdateStatus == EWindowsUpdateStatus.Unknown) ? DataReportingTrack.WindowsUpdateStatusDetectedUnknown :
                                                DataReportingTrack.WindowsUpdateStatusDetectedUpdated);
            }

            CommonUtils.ReportingAgent.AddTracking(printerDriverDetectedStatus, false);
            CommonUtils.ReportingAgent.AddTracking(windowsUpdateDetectedStatus, false);

            // Only on a first run are the raw status names sent as well, for example "NotUpdated",
            // or "NotDetected" when there was no check object.
            if (DataReportingCheck.IsFirstRun)
            {
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstPrinterDriverUpdateStatus, printerDriverDetectedStatusToSend);
                CommonUtils.ReportingAgent.AddTracking(DataReportingTrack.FirstWindowsUpdateStatus, windowsUpdateDetectedStatusToSend);
            }
        }
        
        private void SetDisplayImage()
        {
            // The image is fetched once per view model; later calls keep the first image.
            if (PrinterImage == null)
            {
                PrinterImage = CommonUtils.GetPrinterImage(false);
            }
        }
        public string PrinterModel
        {
            get { return _PrinterModel; }
            set
            {
                _PrinterModel = value;
                OnPropertyChanged("PrinterModel");
            }
        }
        public BitmapImage PrinterImage
        {
            get { return _PrinterImage; }
            set
            {
                _PrinterImage = value;
                OnPropertyChanged("PrinterImage");
            }
        }
     }
}
