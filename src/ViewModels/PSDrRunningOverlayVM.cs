/*
 * Runs the PSDr launcher behind a running overlay, watches the processes it leaves behind, and
 * then either closes the overlay or moves on to the test running page. The constructor arms a
 * one-shot DispatcherTimer. Its tick starts a BackgroundWorker whose DoWork handler starts the
 * launcher and polls process state until it breaks out or the shared CancellationTokenSource is
 * cancelled. The completion handler reads that same source, the worker's pending flag and a
 * registry check to choose between collapsing the overlay and navigating. ClearPendingTasks
 * cancels the source from outside, which stops the polling loop at its next check.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Models;
using ObvoFen.Views.UserControls;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObvoFen.ViewModels
{
    public class PSDrRunningOverlayVM : ViewModelBase
    {
        #region Properties

        private string _OverlayHeaderText;
        
        /// <summary>
        /// The setter raises change notification on every assignment, even when the new value
        /// equals the old one.
        /// </summary>
        public string OverlayHeaderText 
        {
            get {
                return _OverlayHeaderText;
            }
            set {
                _OverlayHeaderText = value;
                OnPropertyChanged("OverlayHeaderText");
            }
        }

        #endregion 
        
        #region Variables

        /// <summary>
        /// Acts as a one-shot timer. The 1 ms interval only defers the background work until the
        /// dispatcher runs its first tick after construction, and OnTimerTick stops the timer
        /// before doing anything else.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer PSDrLauncherTimer = new System.Windows.Threading.DispatcherTimer();
        
        /// <summary>
        /// Created on each tick. runCheckPSDr and the completion handler both read this field to
        /// reach the current worker.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundPSDrCheckRunner;
        /// <summary>
        /// Shared cancellation state. It is created in the constructor, cancelled by the polling
        /// loop, by the catch in runCheckPSDr and by ClearPendingTasks, and read by the loop and
        /// the completion handler. It stays null in design mode.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken = CancellationToken.None;

        #endregion 
        
        #region Constructors

        public PSDrRunningOverlayVM()
        {
            try {
                PSDrLauncherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1); // ms
                PSDrLauncherTimer.Tick += new EventHandler(OnTimerTick);
                // In a designer none of the runtime wiring happens: the timer is not started, no
                // cancellation source is created and the static instance slot is left unset.
                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    PSDrLauncherTimer.Start();
                    _cancellationTokenSource = new CancellationTokenSource();
                    _cancellationToken = _cancellationTokenSource.Token;
                    // Publishes this instance through a static slot on CommonUtils so code outside
                    // this class can reach it.
                    CommonUtils.PSDrRunningOverlayVMInstance = this;
                }
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in PSDrRunningOverlayVM(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        #endregion
        
        #region Events and Overrides
        
        void OnTimerTick(object sender, EventArgs e)
        {
            try {
                // Stopping first makes the tick fire once. Without it, a new worker would be
                // started on every 1 ms tick.
                PSDrLauncherTimer.Stop();
                backgroundPSDrCheckRunner = new System.ComponentModel.BackgroundWorker();
                // The loop in runCheckPSDr calls CancelAsync on this worker when it gives up,
                // which needs cancellation support here and shows up as CancellationPending in the
                // completion handler.
                backgroundPSDrCheckRunner.WorkerSupportsCancellation = true;
                backgroundPSDrCheckRunner.DoWork += new System.ComponentModel.DoWorkEventHandler(runCheckPSDr);
                backgroundPSDrCheckRunner.WorkerReportsProgress = true;
                backgroundPSDrCheckRunner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundPSDrCheckRunner_RunWorkerCompleted);
                backgroundPSDrCheckRunner.RunWorkerAsync();
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in OnTimerTick(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        /// <summary>
        /// Runs on the worker thread. It starts the launcher, waits for it to exit, and then
        /// follows the diagnostic process and its UI process by name. The loop ends either by
        /// cancellation, which means the run was given up, or by a break after the UI process
        /// closes with no other instance running, which means it finished. Only the cancelled
        /// outcome tells the completion handler to collapse the overlay.
        /// </summary>
        private void runCheckPSDr(object sender, System.ComponentModel.DoWorkEventArgs e) {
            Process process = null;
            try {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("runCheckPSDr", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                // The fetched main application path is joined to the relative launcher path by
                // plain concatenation, so it has to end with a directory separator.
                string commandPath = CommonUtils.InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath", null, null);
                commandPath += @"Resources\PsDrLauncher.exe";
                
                // Example: with a full serial number of ABC123 the arguments become "-! /NoSurvey
                // /devid ABC123:NW -s". With no current device or a null serial number, the /devid
                // part is left out.
                string arg = "-! /NoSurvey";
                if (Models.CommonUtils.CurrentPrinterDevice?.FullSerialNumber != null) {
                    arg += $" /devid {Models.CommonUtils.CurrentPrinterDevice.FullSerialNumber}:NW";
                }
                
                arg += " -s";
                
                process = new Process();
                process.StartInfo.FileName = commandPath;
                process.StartInfo.Arguments = arg;
                // With UseShellExecute off, the file is started directly from its path rather than
                // through the shell.
                process.StartInfo.UseShellExecute = false;
                
                // psDrProcess is a one-time snapshot of the diagnostic process, and confirmProcess
                // is the UI process being followed. isFirstAppearance makes the bring-to-front
                // step happen at most once per run.
                Process[] psDrProcess = null;
                Process[] psDrUIProcess = null;
                Process confirmProcess = null;
                bool isFirstAppearance = false;
                string uiPSDr = "HPDiagnosticCoreUI";
                
                process.Start();
                while (!_cancellationTokenSource.IsCancellationRequested) {
                    // While the launcher is still running, the loop only polls every 500 ms.
                    if (!process.HasExited)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // After the launcher exits and while no UI process is being followed, each
                        // 500 ms pass checks the diagnostic process and looks for the UI process.
                        if (confirmProcess == null)
                        {
                            Thread.Sleep(500);
                            // The diagnostic process list is taken once, on the first pass after
                            // the launcher exits, and is never refreshed. An empty list stays
                            // empty, so the exit check below applies only when the process existed
                            // at that moment.
                            if (psDrProcess == null)
                            {
                                psDrProcess = Process.GetProcessesByName("HPPSDr");
                            }
                            else if (psDrProcess.Length > 0)
                            {
                                // Only the first match is watched. Once it has exited, the run
                                // counts as given up and the loop ends.
                                if (psDrProcess[0].HasExited)
                                {
                                    _cancellationTokenSource.Cancel();
                                    break;
                                }
                            }
    
                            psDrUIProcess = Process.GetProcessesByName(uiPSDr);
                            if (psDrUIProcess != null && psDrUIProcess.Length > 0)
                            {
                                confirmProcess = psDrUIProcess[0];
                            }
                            // Gives up when neither process was found and the diagnostic
                            // executable is not installed. There is no break here because the loop
                            // condition sees the cancellation on the next pass.
                            if ((psDrProcess == null || psDrProcess.Length == 0) && confirmProcess == null && !IsPSDrInstalled())
                            {
                                _cancellationTokenSource.Cancel();
                            }
                        }
                        else if (!confirmProcess.HasExited)
                        {
                            // While the followed UI process is alive, the loop polls every 100 ms.
                            // The first time its main window is visible, that window is brought to
                            // the front and shown with a fixed show command, and isFirstAppearance
                            // stops this from repeating, even for a later instance.
                            if (!isFirstAppearance && App.IsWindowVisible(confirmProcess.MainWindowHandle))
                            {
                                App.SetForegroundWindow(confirmProcess.MainWindowHandle);
                                App.ShowWindow(confirmProcess.MainWindowHandle, 9);
                                isFirstAppearance = true;
                            }
    
                            Thread.Sleep(100);
                        }
                        else
                        {
                            // The followed UI process has exited. If another instance with the
                            // same name exists, the loop follows it instead. Otherwise it brings
                            // this application's main window forward and leaves without
                            // cancelling, which the completion handler treats as success.
                            psDrUIProcess = Process.GetProcessesByName(uiPSDr);
                            if (psDrUIProcess != null && psDrUIProcess.Length > 0)
                            {
                                confirmProcess = psDrUIProcess[0];
                            }
                            else
                            {
                                confirmProcess = null;
                                var mainWindowProcess = Process.GetCurrentProcess();
                                App.SetForegroundWindow(mainWindowProcess.MainWindowHandle);
                                App.ShowWindow(mainWindowProcess.MainWindowHandle, 9);
                                break;
                            }
                        }
                    }
                }
    
                // This cleanup runs only on the given-up path. Any UI process still being followed
                // is killed, and CancelAsync marks the worker so that CancellationPending is true
                // in the completion handler.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    if (confirmProcess != null)
                    {
                        confirmProcess.Kill();
                    }
                    
                    backgroundPSDrCheckRunner.CancelAsync();
                }
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("runCheckPSDr exception: " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                // A launcher that could not start or be followed counts as given up, so the
                // completion handler closes the overlay.
                _cancellationTokenSource.Cancel();
            } finally {
                // Releases the launcher's Process object whether the run ended normally or by
                // exception.
                process?.Dispose();
            }
        }
        
        /// <summary>
        /// Runs after DoWork returns, on the thread that started the worker, which is the UI thread
        /// because the timer tick started it. Any cancellation signal or a failed requirement check
        /// collapses the overlay through the main view model. Otherwise the overlay is hidden and
        /// the test running page is shown.
        /// </summary>
        void backgroundPSDrCheckRunner_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("backgroundPSDrCheckRunner_RunWorkerCompleted", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                
                // The conditions are joined with ||, so the registry check is read only when no
                // cancellation was seen.
                if (backgroundPSDrCheckRunner.CancellationPending || _cancellationTokenSource.IsCancellationRequested || !PSDrRequirementInstalled()) {
                    CommonUtils.MainVMInstance.IsOverlayVisible = Visibility.Collapsed;
                    
                } else {
                    // Invoke on the current dispatcher runs both steps synchronously: the overlay
                    // is hidden first, and then the page switches.
                    Dispatcher.CurrentDispatcher.Invoke(() => {
                        IXVEVO.SupportFramework.UI.Navigation.Navigator.SetOverlayVisibility(false);
                        Navigator.NavigateToUserControl(CommonUtils.GetTestRunningPage());
                    });
                }
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in backgroundPSDrCheckRunner_RunWorkerCompleted(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
        
        /// <summary>
        /// Reports whether the diagnostic executable exists under the 32-bit Program Files folder.
        /// A 64-bit process asks for ProgramFilesX86 directly, and a 32-bit process gets that same
        /// folder from ProgramFiles on 64-bit Windows. Any exception is logged and reads as not
        /// installed.
        /// </summary>
        bool IsPSDrInstalled()
        {
            bool result = false;
            try {
                string programfilesFolderPath = Environment.GetFolderPath(Environment.Is64BitProcess ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
                string psDrProcessPath = @"\HP\Diagnostics\PSDR\";
                // The sub-path begins with a separator because GetFolderPath returns the folder
                // without a trailing one.
                result = System.IO.File.Exists(programfilesFolderPath+psDrProcessPath+"HPPSDr.exe");
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in IsPSDrInstalled(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reads the Release value under the .NET Framework 4 Full setup key and requires it to be
        /// at least a fixed minimum. A missing key or value gives false. A value that is not an
        /// integer makes Int32.Parse throw, which is logged and also gives false.
        /// </summary>
        bool PSDrRequirementInstalled()
        {
            bool result = false;
            
            try {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full")) {
                    if (key != null)  {
                        object value = key.GetValue("Release", null);
                        if (value != null)  {
                            result = Int32.Parse(value.ToString()) >= 393295;
                        }
                    }
                }
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in PSDrRequirementInstalled(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
            
            return result;
        }
        
        #endregion 
        
        /// <summary>
        /// Cancels the shared source. A running polling loop sees this at its next check, kills any
        /// followed UI process and ends, and the completion handler then collapses the overlay.
        /// Calling this again does nothing more, because Cancel on an already cancelled source has
        /// no further effect.
        /// </summary>
        public void ClearPendingTasks()
        {
            try {
                _cancellationTokenSource.Cancel();
            } catch (Exception ex) {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug) {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in ClearPendingTasks(): " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            } 
        }
    }
}
