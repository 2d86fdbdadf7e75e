namespace ObvoFen.Models
{
    /// <summary>
    /// The first three values index PrinterStatusVM's status texts.
    /// </summary>
    public enum EPrinterStatus
    {
        Online,
        Offline,
        NotDetected,
        Unknown
    }

    /// <summary>
    /// The values index PrinterStatusVM's firmware status and recommendation texts.
    /// </summary>
    public enum EAutoFirmwareUpdateStatus
    {
        Enabled,
        Disabled,
        NotDetected
    }

    public enum EPrinterDriverStatus
    {
        Updated,
        NotUpdated,
        NotDetected,
        Unknown
    }

    public enum EWindowsUpdateStatus
    {
        Updated,
        NotUpdated,
        NotDetected,
        Unknown
    }

    /// <summary>
    /// The values index PrinterStatusVM's error messages, so the order must stay.
    /// </summary>
    public enum EAutoFirmwareStatusChangedResult
    {
        Changed,
        Error,
        NotIdle,
        Timeout
    }

    /// <summary>
    /// Each value is the index of its slot in the usage report.
    /// </summary>
    public enum DataReportingTrack
    {
        NoPrinterDetected,
        ProductNumber,
        PrinterStatusOnline,
        PrinterStatusOffline,
        PrinterStatusNotDetected,
        AutomaticFirmwareUpdateStatusOn,
        AutomaticFirmwareUpdateStatusOff,
        AutomaticFirmwareUpdateStatusNotDetected,
        PrinterDriverStatusNotDetected,
        PrinterDriverStatusDetectedUpdated,
        PrinterDriverStatusDetectedNotUpdated,
        PrinterDriverStatusDetectedUnknown,
        WindowsUpdateStatusNotDetected,
        WindowsUpdateStatusDetectedUpdated,
        WindowsUpdateStatusDetectedNotUpdated,
        WindowsUpdateStatusDetectedUnknown,
        FirstPrinterStatus,
        FirstAutomaticFirmwareUpdateStatus,
        FirstPrinterDriverUpdateStatus,
        FirstWindowsUpdateStatus,
        LastPrinterStatus,
        LastAutomaticFirmwareUpdateStatus,
        LastPrinterDriverUpdateStatus,
        LastWindowsUpdateStatus,
        RecheckButton,
        AboutButton,
        FeedbackButton,
        PSDrButton,
        EnableFirmwareUpdateAutomatic,
        DisableFirmwareUpdateNow,
        PrinterDriverStatusButton,
        WindowsUpdateStatusButton
    }

    public enum FeedbackContextType
    {
        PrinterOfflineCheck
    }

    /// <summary>
    /// Type of an address in the ARP table.
    /// </summary>
    public enum AddressType
    {
        Dynamic,
        Invalid,
        Static,
        Unknown
    }
}
