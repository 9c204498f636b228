/*
 * Mirrors the spooler's native records field for field, so Marshal can read them from the buffers
 * filled by the Interop calls or pass them in. The sequential layout and field order must match
 * the native definitions exactly. Each string field is a pointer to a UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;

namespace JALDALIX.Win32Interoperation
{
    /// <summary>
    /// The two DWORD halves of a 64-bit count of 100-nanosecond intervals since 1601.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        /// <summary>
        /// The low half comes first, as in the native layout. The 64-bit count is
        /// ((ulong)DateTimeHigh &lt;&lt; 32) | DateTimeLow, so a high of 2 and a low of 1 give
        /// 8589934593 intervals.
        /// </summary>
        public uint DateTimeLow;
        public uint DateTimeHigh;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_5
    {
        public string pPrinterName;
        public string pPortName;
        public uint Attributes;
        public uint DeviceNotSelectedTimeout;
        public uint TransmissionRetryTimeout;
    }

    /// <summary>
    /// Declared as a class rather than a struct, so an instance is a reference and its fields start
    /// as null and zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class PRINTER_INFO_2
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pComment;
        public string pLocation;
        public IntPtr pDevMode;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DRIVER_INFO_8
    {
        public uint cVersion;
        public string pName;
        public string pEnvironment;
        public string pDriverPath;
        public string pDataFile;
        public string pConfigFile;
        public string pHelpFile;
        public string pDependentFiles;
        public string pMonitorName;
        public string pDefaultDataType;
        /// <summary>
        /// When read as a string, a double-null-terminated list yields only its first entry.
        /// </summary>
        public string pszzPreviousNames;
        public FILETIME ftDriverDate;
        public ulong dwlDriverVersion;
        public string pszMfgName;
        public string pszOEMUrl;
        public string pszHardwareID;
        public string pszProvider;
        public string pszPrintProcessor;
        public string pszVendorSetup;
        public string pszzColorProfiles;
        public string pszInfPath;
        public uint dwPrinterDriverAttributes;
        public string pszzCoreDriverDependencies;
        public FILETIME ftMinInboxDriverVerDate;
        public ulong dwlMinInboxDriverVerVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PORT_INFO_2
    {
        public string pPortName;
        public string pMonitorName;
        public string pDescription;
        /// <summary>
        /// PortType is backed by uint, so this field keeps the native DWORD size.
        /// </summary>
        public PortType fPortType;
        public uint Reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_DEFAULTS
    {
        public string pDatatype;
        public IntPtr pDevMode;
        public PRINTER_DEFAULTS_FLAG DesiredAccess;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOC_INFO_1
    {
        public string pDocName;
        public string pOutputFile;
        /// <summary>
        /// A null pOutputFile sends the job to the printer rather than to a file. pDataType names
        /// the data format, such as RAW.
        /// </summary>
        public string pDataType;
    }
}
