/*
 * Gathers four printer and system statuses by running three independent probes in parallel. Their
 * results go into properties that start as NotDetected. ResetInternalData builds the probes as
 * unstarted tasks that share one cancellation token. RunScan starts them all and blocks until each
 * finishes, after which the status properties can be read. A task can be started only once, so
 * ResetInternalData must run again before a second scan. ClearPendingTasks cancels the shared
 * token and forwards to the overlay view model when one exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models
{
    class PrinterOfflineDiag
    {
        /// <summary>
        /// Each status stays NotDetected until a probe sets it, and a probe that throws leaves its
        /// status unchanged.
        /// </summary>
        private EPrinterStatus _PrinterStatus = EPrinterStatus.NotDetected;
        private EAutoFirmwareUpdateStatus _AutomaticFirmwareUpdateStatus = EAutoFirmwareUpdateStatus.NotDetected;
        private EPrinterDriverStatus _PrinterDriverStatus = EPrinterDriverStatus.NotDetected;
        private EWindowsUpdateStatus _WindowsUpdateStatus = EWindowsUpdateStatus.NotDetected;
        private List<Task> updateTasks;
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        // Default Constructor: PrinterOfflineDiag
        //----------------------

        public PrinterOfflineDiag()
        {
            // The constructor builds the task list, so RunScan can be called directly on a new
            // instance.
            ResetInternalData();
        }

        // Method: ResetInternalData
        //----------------------

        public void ResetInternalData()
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("PrinterOfflineDiag inititalization", DebugLog.IndentType.None);

                // Each reset creates a new list and token source. This replaces tasks that have
                // already run and any token cancelled by ClearPendingTasks.
                updateTasks = new List<Task>();
                cancellationTokenSource = new CancellationTokenSource();
                cancellationToken = cancellationTokenSource.Token;
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception creating Task list" + exception.Message, DebugLog.IndentType.None);
            }

            Action windowUpdate = () =>
            {
                try
                {
                    // Maps the three-state result: null gives NotDetected, true (updates pending)
                    // gives NotUpdated, and false gives Updated.
                    bool? hasPendingUpdates = WindowsUpdateCheck.HasPendingUpdates();
                    if (hasPendingUpdates == null)
                    {
                        WindowsUpdateStatus = EWindowsUpdateStatus.NotDetected;
                    }
                    else if (hasPendingUpdates == true)
                    {
                        WindowsUpdateStatus = EWindowsUpdateStatus.NotUpdated;
                    }
                    else
                    {
                        WindowsUpdateStatus = EWindowsUpdateStatus.Updated;
                    }
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception WindowsUpdateCheck.HasPendingUpdates() => " + exception.Message, DebugLog.IndentType.None);
                }
            };
            // Created with new Task, so it does not run until UpdateStatus starts it.
            updateTasks.Add(new Task(windowUpdate, cancellationToken));




            Action printerUpdate = () =>
            {
                try
                {
                    // Uses the same null, true and false mapping as the Windows update probe,
                    // applied to the driver of CommonUtils.CurrentPrinterDevice.
                    bool? hasPendingUpdates = PrinterUpdateCheck.HasPendingUpdates(CommonUtils.CurrentPrinterDevice);
                    if (hasPendingUpdates == null)
                    {
                        PrinterDriverStatus = EPrinterDriverStatus.NotDetected;
                    }
                    else if (hasPendingUpdates == true)
                    {
                        PrinterDriverStatus = EPrinterDriverStatus.NotUpdated;
                    }
                    else
                    {
                        PrinterDriverStatus = EPrinterDriverStatus.Updated;
                    }
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception PrinterUpdateCheck.HasPendingUpdates() => " + exception.Message, DebugLog.IndentType.None);
                }
            };
            updateTasks.Add(new Task(printerUpdate, cancellationToken));

            // Both steps share one action so they run in order. CheckAutomaticFirmwareUpdateStatus
            // reads PrinterStatus and returns NotDetected while it is still NotDetected, so it
            // must see the value written just before it.
            Action printerStatusAndAutoFirmware = () =>
            {
                try
                {
                    PrinterStatus = CommonUtils.CurrentPrinterDevice.Status;
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception getting printer Status => " + exception.Message, DebugLog.IndentType.None);
                }

                // Kept in its own try so that a failure reading the printer status does not skip
                // the firmware check.
                try
                {
                    AutomaticFirmwareUpdateStatus = CheckAutomaticFirmwareUpdateStatus();
                }
                catch (Exception exception)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception getting automatic firmware update status => " + exception.Message, DebugLog.IndentType.None);
                }

            };
            updateTasks.Add(new Task(printerStatusAndAutoFirmware, cancellationToken));
        }

        private EAutoFirmwareUpdateStatus CheckAutomaticFirmwareUpdateStatus()
        {
            EAutoFirmwareUpdateStatus retVal = EAutoFirmwareUpdateStatus.NotDetected;
            try
            {
                // Skips the device query when no printer status was detected and returns
                // NotDetected.
                if (PrinterStatus != EPrinterStatus.NotDetected)
                {
                    retVal = CommonUtils.CurrentPrinterDevice.AutomaticFirmwareUpdateStatus;
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in CheckAutomaticFirmwareUpdateStatus() => " + exception.Message, DebugLog.IndentType.None);
            }
            return retVal;
        }

        public EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdate(bool enableAutomaticFirmware)
        {
            // Stays Error when the device call throws.
            EAutoFirmwareStatusChangedResult retVal = EAutoFirmwareStatusChangedResult.Error;
            try
            {
                retVal = CommonUtils.CurrentPrinterDevice.EnableAutomaticFirmwareUpdates(enableAutomaticFirmware);
                // Only a Changed result refreshes the stored status; any other result leaves it as
                // it was.
                if (retVal == EAutoFirmwareStatusChangedResult.Changed)
                {
                    AutomaticFirmwareUpdateStatus = CheckAutomaticFirmwareUpdateStatus();
                }
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdate() => " + exception.Message, DebugLog.IndentType.None);
            }
            return retVal;
        }

        private void UpdateStatus()
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("entered updateStatus", DebugLog.IndentType.None);

                // Starting a task a second time throws InvalidOperationException, which is caught
                // below and logged. Tasks cancelled through the token also end in an exception
                // from Start or WaitAll, which is handled the same way.
                foreach (Task t in updateTasks)
                    t.Start();
                // Blocks until all three probes finish, so the status properties are final when
                // this returns.
                Task.WaitAll(updateTasks.ToArray());
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in UpdateStatus(): " + exception.Message, DebugLog.IndentType.None);
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("exiting updateStatus", DebugLog.IndentType.None);
        }

        public void ClearPendingTasks()
        {
            // Cancellation only affects tasks that have not begun, because the probe actions never
            // check the token once running.
            cancellationTokenSource.Cancel();
            // Forwarded only when the overlay view model instance is not null.
            CommonUtils.PSDrRunningOverlayVMInstance?.ClearPendingTasks();
        }

        //-----------------------------------------------------------------------
        // Method: public void RunScan()
        //-----------------------------------------------------------------------
        public void RunScan()
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Entered RunScan", DebugLog.IndentType.None);

                //Get various outputs
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Updating status", DebugLog.IndentType.None);
                // RunScan blocks its caller for as long as the slowest probe takes.
                UpdateStatus();
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RunScan: (" + Directory.GetCurrentDirectory() + ") " + exception.Message, DebugLog.IndentType.None);
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exiting RunScan", DebugLog.IndentType.None);
        }

        /// <summary>
        /// These setters are internal and are written from the task threads, so read the properties
        /// only after RunScan returns.
        /// </summary>
        public EPrinterStatus PrinterStatus
        {
            get { return _PrinterStatus; }
            internal set { _PrinterStatus = value; }
        }

        public EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus
        {
            get { return _AutomaticFirmwareUpdateStatus; }
            internal set { _AutomaticFirmwareUpdateStatus = value; }
        }

        public EPrinterDriverStatus PrinterDriverStatus
        {
            get { return _PrinterDriverStatus; }
            internal set { _PrinterDriverStatus = value; }
        }

        public EWindowsUpdateStatus WindowsUpdateStatus
        {
            get { return _WindowsUpdateStatus; }
            internal set { _WindowsUpdateStatus = value; }
        }
    }
}
