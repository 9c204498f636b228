/*
 * Represents local printers built from spooler enumeration, pairing each level-5 printer record
 * with its level-8 driver record. Status is read live from WMI on each access, and Write sends
 * bytes as a raw print job. The static helpers share the Win32 two-call pattern: a first call with
 * no buffer reports the size needed, unmanaged memory of that size is allocated, and a second call
 * fills it. Records are then marshalled out and the buffer is freed. Structures passed to the
 * spooler are marshalled into temporary unmanaged memory for a single call, then destroyed and
 * freed.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using JALDALIX.Win32Interoperation;
using System.Runtime.InteropServices;

namespace JALDALIX.Management
{
    public class Printer : IComparable
    {
        /// <summary>
        /// Set only by the constructor from the driver record fetched alongside the printer.
        /// </summary>
        private PrinterDriver driver;
        public string Name { private set; get; }
        public string Port { set; get; }
        public PrinterDriver Driver { get { return driver; } }

        /// <summary>
        /// Runs a new WMI query on every read, so the value reflects the spooler at that moment and
        /// is never cached.
        /// </summary>
        public PrinterStatus Status
        {
            get
            {
                string scope = "\\root\\cimv2";
                // Backslashes and quotes are escaped so the name fits inside a WQL string literal;
                // for example \\srv\P1 becomes \\\\srv\\P1.
                string name = this.Name == null ? null : this.Name.Replace("\\", "\\\\").Replace("\"", "\\\"");
                string sql = string.Format("SELECT * FROM Win32_Printer WHERE Name = \"{0}\"", name);
                ManagementObjectSearcher search = new ManagementObjectSearcher(scope, sql);

                foreach ( ManagementObject i in search.Get() )
                {
                    object o = i["PrinterStatus"];
                    // Only a ushort in the range 1 to 7 returns at once; any other value or type
                    // moves on to the next match and finally falls through to Unknown.
                    if ( o is ushort )
                    {
                        switch ( (ushort)o )
                        {
                            case 1: return PrinterStatus.Other;
                            case 2: return PrinterStatus.Unknown;
                            case 3: return PrinterStatus.Idle;
                            case 4: return PrinterStatus.Printing;
                            case 5: return PrinterStatus.Warmup;
                            case 6: return PrinterStatus.StoppedPrinting;
                            case 7: return PrinterStatus.Offline;
                        }
                    }
                }
                return PrinterStatus.Unknown;
            }
        }

        /// <summary>
        /// Private because instances come only from EnumLocalPrinters, which has both records in
        /// hand.
        /// </summary>
        private Printer(PRINTER_INFO_5 printer_info, DRIVER_INFO_8 driver_info)
        {
            this.Name = printer_info.pPrinterName;
            this.Port = printer_info.pPortName;
            this.driver = new PrinterDriver(driver_info);
        }

        /// <summary>
        /// obj must be a Printer, because the cast is unchecked; ordering is by printer name.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Name.CompareTo(((Printer)obj).Name);
        }

        public void Write(byte[] data)
        {
            WriteToPrinter(Name, data);
        }

        /// <summary>
        /// Printers that can't be opened, or whose driver can't be read, are logged and left out,
        /// so the list may be shorter than the spooler's count.
        /// </summary>
        public static List<Printer> EnumLocalPrinters()
        {
            uint needed = 0;
            uint returned = 0;
            List<Printer> result = new List<Printer>();

            // This sizing call only fills needed, so its return value is ignored.
            Interop.EnumPrinters(PrinterEnumFlags.LOCAL, null, 5, IntPtr.Zero, 0, ref needed, ref returned);
            IntPtr needed_bytes = Marshal.AllocHGlobal((int)needed);
            if ( Interop.EnumPrinters(PrinterEnumFlags.LOCAL, null, 5, needed_bytes, needed, ref needed, ref returned) )
            {
                IntPtr offset = needed_bytes;
                // PtrToStructure copies the string fields into managed strings, which keeps each
                // Printer valid after the buffer is freed below.
                for ( int i = 0 ; i < returned ; ++i )
                {
                    PRINTER_INFO_5 printerInfo = (PRINTER_INFO_5)Marshal.PtrToStructure(offset, typeof(PRINTER_INFO_5));

                    if ( Interop.OpenPrinter(printerInfo.pPrinterName, out IntPtr hPrinter, IntPtr.Zero) )
                    {
                        uint driver_needed = 0;
                        // The same size-then-fill pattern, this time per printer for its driver
                        // record.
                        Interop.GetPrinterDriver(hPrinter, null, 8, IntPtr.Zero, 0, ref driver_needed);
                        IntPtr driver_bytes = Marshal.AllocHGlobal((int)driver_needed);
                        if ( Interop.GetPrinterDriver(hPrinter, null, 8, driver_bytes, driver_needed, ref driver_needed) )
                        {
                            DRIVER_INFO_8 driverInfo = (DRIVER_INFO_8)Marshal.PtrToStructure(driver_bytes, typeof(DRIVER_INFO_8));
                            result.Add(new Printer(printerInfo, driverInfo));
                        }
                        else
                        {
                            Console.WriteLine("GetPrinterDriver Failed {0}: {1:X8}", printerInfo.pPrinterName, Marshal.GetLastWin32Error());
                        }
                        // The driver buffer and the printer handle are released on both the
                        // success and failure paths before the next record is read.
                        Marshal.FreeHGlobal(driver_bytes);
                        Interop.ClosePrinter(hPrinter);
                    }
                    else
                    {
                        Console.WriteLine("OpenPrinter Failed {0}: {1:X8}", printerInfo.pPrinterName, Marshal.GetLastWin32Error());
                    }
                    // Records lie back to back, so with three printers and a struct size S they
                    // are read at base, base+S and base+2S.
                    offset += Marshal.SizeOf(typeof(PRINTER_INFO_5));
                }
            }
            else
            {
                Console.WriteLine("EnumPrinters Failed : {0:X8}", Marshal.GetLastWin32Error());
            }

            // Freed whether or not enumeration succeeded, after every record has been copied out.
            Marshal.FreeHGlobal(needed_bytes);

            return result;
        }

        /// <summary>
        /// Uses the same two-call pattern as EnumLocalPrinters, but a failed fill returns an empty
        /// list without logging.
        /// </summary>
        public static List<PortInfo> EnumLocalPorts()
        {
            List<PortInfo> result = new List<PortInfo>();
            uint needed = 0;
            uint returned = 0;

            Interop.EnumPorts("", 2, IntPtr.Zero, 0, ref needed, ref returned);
            IntPtr needed_bytes = Marshal.AllocHGlobal((int)needed);
            if ( Interop.EnumPorts("", 2, needed_bytes, needed, ref needed, ref returned) )
            {
                IntPtr offset = needed_bytes;
                for ( int i = 0 ; i < returned ; ++i )
                {
                    PORT_INFO_2 info = (PORT_INFO_2)Marshal.PtrToStructure(offset, typeof(PORT_INFO_2));
                    result.Add(new PortInfo(info));

                    offset += Marshal.SizeOf(typeof(PORT_INFO_2));
                }
            }
            Marshal.FreeHGlobal(needed_bytes);
            return result;
        }

        /// <summary>
        /// Returns true only when the open, the level-2 read and the write-back all succeed;
        /// administer access is requested because SetPrinter needs it to change printer settings.
        /// </summary>
        public static bool SetPrinterPort(string PrinterName, string Port)
        {
            bool result = false;
            IntPtr hPrinter = IntPtr.Zero;
            if ( OpenPrinter(PrinterName, out hPrinter, new PRINTER_DEFAULTS() { DesiredAccess = PRINTER_DEFAULTS_FLAG.PRINTER_ACCESS_USE | PRINTER_DEFAULTS_FLAG.PRINTER_ACCESS_ADMINISTER, pDatatype = null, pDevMode = IntPtr.Zero }) )
            {
                PRINTER_INFO_2 info;
                info = GetPrinter(hPrinter);
                if ( info != null )
                {
                    // Only the port changes; every other level 2 field is written back as read,
                    // save the device mode and security descriptor, which GetPrinter leaves null
                    // so that the spooler keeps its own.
                    info.pPortName = Port;
                    if ( SetPrinter(hPrinter, info) )
                    {
                        result = true;
                    }
                }
                // The handle is closed whenever the open succeeded, even if the read or the write
                // failed.
                Interop.ClosePrinter(hPrinter);
            }
            return result;
        }

        /// <summary>
        /// Sends the bytes as a RAW job, which the spooler passes to the port without driver
        /// rendering; if the open fails the handle stays zero and nothing is written.
        /// </summary>
        public static void WriteToPrinter(string printer, byte[] data)
        {
            IntPtr hPrinter = IntPtr.Zero;

            Interop.OpenPrinter(printer, out hPrinter, IntPtr.Zero);

            if ( hPrinter != IntPtr.Zero)
            {
                DOC_INFO_1 doc_info = new DOC_INFO_1
                {
                    pDocName = "JALDALIX Product Tools File",
                    pOutputFile = null,
                    pDataType = "RAW"
                };

                // A zero job id means the document could not be started; the error code is printed
                // in decimal and hex, for example 1801 as 1801(709).
                if ( StartDocPrinter(hPrinter, doc_info) != 0 )
                {
                    // The whole array goes in one call, and EndDocPrinter then closes the job.
                    Interop.WritePrinter(hPrinter, data, (uint)data.Length, out uint written);
                    Interop.EndDocPrinter(hPrinter);
                }
                else
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    Console.WriteLine(string.Format("System Error Code: {0}({0:X})", errorCode));
                }
            }
            Interop.ClosePrinter(hPrinter);
        }

        /// <summary>
        /// DestroyStructure frees the unmanaged string copies that StructureToPtr made, so it must
        /// run before the block itself is freed.
        /// </summary>
        private static uint StartDocPrinter(IntPtr hPrinter, DOC_INFO_1 doc_info)
        {
            IntPtr pdoc_info = Marshal.AllocHGlobal(Marshal.SizeOf(doc_info));
            Marshal.StructureToPtr(doc_info, pdoc_info, false);

            uint jobId = Interop.StartDocPrinter(hPrinter, 1, pdoc_info);

            Marshal.DestroyStructure(pdoc_info, typeof(DOC_INFO_1));
            Marshal.FreeHGlobal(pdoc_info);
            return jobId;
        }

        /// <summary>
        /// Marshals the defaults the same way as StartDocPrinter; the handle comes back through
        /// phPrinter only when the return is true.
        /// </summary>
        private static bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, PRINTER_DEFAULTS defaults)
        {
            IntPtr pDefault = Marshal.AllocHGlobal(Marshal.SizeOf(defaults));
            Marshal.StructureToPtr(defaults, pDefault, false);

            bool bState = Interop.OpenPrinter(pPrinterName, out phPrinter, pDefault);
            
            Marshal.DestroyStructure(pDefault, typeof(PRINTER_DEFAULTS));
            Marshal.FreeHGlobal(pDefault);
            return bState;
        }

        /// <summary>
        /// Writes level 2 with no control command, so only the fields in info change.
        /// </summary>
        private static bool SetPrinter(IntPtr hPrinter, PRINTER_INFO_2 info)
        {
            IntPtr pPrinterInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
            Marshal.StructureToPtr(info, pPrinterInfo, false);

            bool bState = Interop.SetPrinter(hPrinter, 2, pPrinterInfo, PrinterControl.NONE);

            Marshal.DestroyStructure(pPrinterInfo, typeof(PRINTER_INFO_2));
            Marshal.FreeHGlobal(pPrinterInfo);
            return bState;
        }

        /// <summary>
        /// Returns null when the second GetPrinter call fails; the buffer is freed on both paths,
        /// after the struct has been filled. The device mode and security descriptor point into
        /// that buffer, so they are returned null, which SetPrinter takes as unchanged.
        /// </summary>
        private static PRINTER_INFO_2 GetPrinter(IntPtr hPrinter)
        {
            uint needed = 0;
            // Created before the call because this PtrToStructure overload fills an existing
            // object rather than returning a new one.
            PRINTER_INFO_2 info = new PRINTER_INFO_2();

            Interop.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, ref needed);
            IntPtr needed_bytes = Marshal.AllocHGlobal((int)needed);
            if ( Interop.GetPrinter(hPrinter, 2, needed_bytes, needed, ref needed) )
            {
                Marshal.PtrToStructure(needed_bytes, info);
                info.pDevMode = IntPtr.Zero;
                info.pSecurityDescriptor = IntPtr.Zero;
                Marshal.FreeHGlobal(needed_bytes);
                return info;
            }
            else
            {
                Marshal.FreeHGlobal(needed_bytes);
            }
            return null;
        }
    }
}
