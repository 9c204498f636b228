namespace JALDALIX.Management
{
    /// <summary>
    /// Valued as WMI's Win32_Printer.PrinterStatus.
    /// </summary>
    public enum PrinterStatus
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        Warmup = 5,
        StoppedPrinting = 6,
        Offline = 7
    }
}
