// Stand-in for WMI's System.Management off Windows, where Mono's own throws NotImplementedException.
// It answers only SELECT * FROM Win32_Printer WHERE Name = "…", from $SPOOLER_DIR/printers.txt
// (name, port, driver name, status), the file of the spooler stand-in in stubs/winspool.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Looks up printers by exact name in a tab-separated file, giving one object per matching line
    /// that holds only its status; unlike WMI, any other query throws NotSupportedException.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string query;

        /// <summary>
        /// The scope is ignored here, whereas the real class connects to it.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query, "^SELECT \\* FROM Win32_Printer WHERE Name = \"((?:[^\"\\\\]|\\\\.)*)\"$", RegexOptions.IgnoreCase);
            if ( !match.Success )
            {
                throw new NotSupportedException(query);
            }
            // WQL's escapes \\ and \" are undone.
            string name = Regex.Replace(match.Groups[1].Value, "\\\\(.)", "$1");
            string file = Path.Combine(Environment.GetEnvironmentVariable("SPOOLER_DIR") ?? ".", "printers.txt");
            List<ManagementObject> found = new List<ManagementObject>();
            foreach ( string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0] )
            {
                string[] fields = line.Split('\t');
                if ( fields[0] == name )
                {
                    found.Add(new ManagementObject(ushort.Parse(fields[3])));
                }
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly IEnumerable objects;

        internal ManagementObjectCollection(IEnumerable objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly ushort printerStatus;

        internal ManagementObject(ushort printerStatus)
        {
            this.printerStatus = printerStatus;
        }

        /// <summary>
        /// Only Win32_Printer's PrinterStatus is known.
        /// </summary>
        public object this[string propertyName]
        {
            get { return propertyName == "PrinterStatus" ? printerStatus : throw new KeyNotFoundException(propertyName); }
        }
    }
}
