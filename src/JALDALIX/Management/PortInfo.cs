/*
 * Wraps one level-2 port record from the spooler's port enumeration. Its properties are copied
 * once in the constructor and can't be set from outside, and ports compare by name so a list of
 * them can be sorted.
 */
using System;
using System.Management;
using JALDALIX.Win32Interoperation;

namespace JALDALIX.Management
{
    public class PortInfo : IComparable
    {
        public string Name { private set; get; }
        public string Monitor { private set; get; }
        public PortType Type { private set; get; }
        public string Description { private set; get; }

        public PortInfo(PORT_INFO_2 info)
        {
            Name = info.pPortName;
            Monitor = info.pMonitorName;
            Type = info.fPortType;
            Description = info.pDescription;
        }

        public int CompareTo(object obj)
        {
            return Name.CompareTo(((PortInfo)obj).Name);
        }
    }
}
