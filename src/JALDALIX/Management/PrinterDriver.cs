/*
 * Describes installed printer drivers from level-8 driver records, turning the packed version
 * number and FILETIME date into a readable string and DateTime. The static enumerator uses the
 * usual two-call pattern: it sizes the buffer, fills it, walks the contiguous records and frees
 * the buffer; on failure it returns an empty list.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using JALDALIX.Win32Interoperation;

namespace JALDALIX.Management
{
    public class PrinterDriver : IComparable
    {
        public string Name { private set; get; }
        public string Provider { private set; get; }
        public string Version { private set; get; }
        public DateTime Date { private set; get; }
        public string Inf { private set; get; }
        public string InfName { private set; get; }
        public string Environment { private set; get; }
        public string HardwareID { private set; get; }

        public static IList<PrinterDriver> EnumLocalPrinterDriver()
        {
            uint needed = 0;
            uint returned = 0;
            List<PrinterDriver> result = new List<PrinterDriver>();

            // The sizing call only sets needed.
            Interop.EnumPrinterDrivers(null, null, 8, IntPtr.Zero, 0, ref needed, ref returned);

            IntPtr pAddr = Marshal.AllocHGlobal((int) needed);
            if ( Interop.EnumPrinterDrivers(null, null, 8, pAddr, needed, ref needed, ref returned) )
            {
                IntPtr offset = pAddr;
                for ( int i = 0 ; i < returned ; ++i )
                {
                    DRIVER_INFO_8 info = (DRIVER_INFO_8)Marshal.PtrToStructure(offset, typeof(DRIVER_INFO_8));
                    result.Add(new PrinterDriver(info));
                    offset += Marshal.SizeOf(typeof(DRIVER_INFO_8));
                }
            }
            Marshal.FreeHGlobal(pAddr);
            return result;
        }

        public PrinterDriver(DRIVER_INFO_8 info)
        {
            Name = info.pName;
            Provider = info.pszProvider;
            ulong mask = 0xffff;
            ulong driver_version = info.dwlDriverVersion;
            // The 64-bit version holds four 16-bit parts, high to low; for example
            // 0x0003000100000002 becomes 3.1.0.2.
            Version = string.Format("{0}.{1}.{2}.{3}", (driver_version >> 48) & mask, (driver_version >> 32) & mask, (driver_version >> 16) & mask, driver_version & mask);
            // Joins the two 32-bit FILETIME halves into one tick count; high 1 and low 0 give
            // 4294967296, and FromFileTime converts the result to local time.
            long ft = ((long)info.ftDriverDate.DateTimeHigh << 32) + info.ftDriverDate.DateTimeLow;
            Date = DateTime.FromFileTime(ft);
            Environment = info.pEnvironment;
            Inf = info.pszInfPath;
            // Keeps only the file name of the INF path.
            InfName = Path.GetFileName(info.pszInfPath);
            HardwareID = info.pszHardwareID;
        }

        public int CompareTo(object obj)
        {
            return Name.CompareTo(((PrinterDriver)obj).Name);
        }
    }
}
