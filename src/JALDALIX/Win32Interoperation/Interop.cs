/*
 * Declares the print spooler functions as P/Invoke signatures. With CharSet.Unicode the runtime
 * binds each one to its wide-character export. SetLastError keeps the Win32 error, so
 * Marshal.GetLastWin32Error can read it after a false return.
 */
using System;
using System.Runtime.InteropServices;

namespace JALDALIX.Win32Interoperation
{
    /// <summary>
    /// The print spooler's entry points in winspool.drv.
    /// </summary>
    public static class Interop
    {
        /// <summary>
        /// Level picks the record type written into pPrinterEnum, such as PRINTER_INFO_2 or
        /// PRINTER_INFO_5. When cbBuf is too small the call fails and pcbNeeded reports the bytes
        /// required, so a first call with cbBuf 0 gives the buffer size.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumPrinters(PrinterEnumFlags Flags, string Name, uint Level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        /// <summary>
        /// A handle obtained here must be released with ClosePrinter. A pDefault of IntPtr.Zero
        /// asks for default access; otherwise it points to a marshalled PRINTER_DEFAULTS.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinterDriver(IntPtr hPrinter, string pEnvironment, uint Level, IntPtr pDriverInfo, uint cbBuf, ref uint pcbNeeded);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumPrinterDrivers(string pName, string pEnvironment, uint Level, IntPtr pDriverInfo, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumPorts(string pName, uint Level, IntPtr pPorts, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinter(IntPtr hPrinter, uint Level, IntPtr pPrinter, uint cbBuf, ref uint pcbNeeded);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetPrinter(IntPtr hPrinter, uint Level, IntPtr pPrinter, PrinterControl Command);

        /// <summary>
        /// Returns the new job's id, or 0 on failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint StartDocPrinter(IntPtr hPrinter, uint Level, IntPtr pDocInfo);

        /// <summary>
        /// A job is written by calling OpenPrinter, StartDocPrinter, WritePrinter and EndDocPrinter
        /// on one handle, then ClosePrinter. pcWritten can come back smaller than cbBuf.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBuf, uint cbBuf, out uint pcWritten);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);
    }
}
