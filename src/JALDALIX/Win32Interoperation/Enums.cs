/*
 * Bit values for the spooler calls: printer enumeration scope, port capabilities, requested
 * printer access and the SetPrinter command.
 */
using System;

namespace JALDALIX.Win32Interoperation
{
    [Flags]
    public enum PrinterEnumFlags : uint
    {
        LOCAL = 0x00000002
    }

    [Flags]
    public enum PortType : uint
    {
        WRITE = 0x0001,
        READ = 0x0002,
        REDIRECTED = 0x0004,
        NET_ATTACHED = 0x0008
    }

    [Flags]
    public enum PRINTER_DEFAULTS_FLAG : uint
    {
        PRINTER_ACCESS_ADMINISTER = 0x00000004,
        PRINTER_ACCESS_USE = 0x00000008
    }

    public enum PrinterControl : uint
    {
        /// <summary>
        /// Zero sends no command, so SetPrinter only applies the supplied printer info.
        /// </summary>
        NONE = 0
    }
}
