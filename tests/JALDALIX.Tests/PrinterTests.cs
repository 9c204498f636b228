/*
 * Tests enumeration, port moves, raw job writing and status lookup against tab-separated files in
 * a fresh temporary directory. The constructor writes drivers.txt and printers.txt, a test may
 * overwrite them or add files, and Dispose deletes the directory. A printer row gives name, port,
 * driver and numeric status. A driver row gives name, environment, provider, version, date, INF
 * path and hardware ID.
 */
using System;
using System.IO;
using System.Linq;
using JALDALIX.Management;
using JALDALIX.Win32Interoperation;
using Xunit;

namespace JALDALIX.Tests
{
    /// <summary>
    /// Runs the library against the spooler and WMI stand-ins in stubs/, each test with its own
    /// SPOOLER_DIR. The tests share that variable, so they stay in this one class, which xunit runs
    /// one test at a time.
    /// </summary>
    public class PrinterTests : IDisposable
    {
        /// <summary>
        /// Holds two drivers; the Orphan row in printers.txt names a driver that has no row here.
        /// </summary>
        private const string Drivers =
            "Contoso PCL6\tWindows x64\tContoso\t10.0.19041.1\t2021-06-21\tC:\\Windows\\INF\\contoso.inf\tcontoso_pcl6\n" +
            "Fabrikam Label\tWindows x64\tFabrikam\t2.4.0.17\t2019-11-05\tC:\\Windows\\INF\\oem12.inf\tUSBPRINT\\FabrikamLABEL\n";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public PrinterTests()
        {
            Directory.CreateDirectory(dir);
            // This must be set before any library call so that the call finds this test's files.
            Environment.SetEnvironmentVariable("SPOOLER_DIR", dir);
            Write("drivers.txt", Drivers);
            Write("printers.txt", "Office\tIP_Office\tContoso PCL6\t3\nOrphan\tLPT1:\tNo Such Driver\t3\nLabels\tUSB001\tFabrikam Label\t7\n");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(dir, file), text);
        }

        [Fact]
        public void EnumLocalPrintersGivesEachPrinterWithItsDriverAndLeavesOutOneWithout()
        {
            var printers = Printer.EnumLocalPrinters();

            // Three printer rows yield two printers, kept in file order. Orphan is dropped because
            // its driver has no row.
            Assert.Equal(new[] { "Office", "Labels" }, printers.Select(p => p.Name));
            Assert.Equal(new[] { "IP_Office", "USB001" }, printers.Select(p => p.Port));
            PrinterDriver driver = printers[1].Driver;
            Assert.Equal("Fabrikam Label", driver.Name);
            Assert.Equal("2.4.0.17", driver.Version);
            Assert.Equal(new DateTime(2019, 11, 5, 0, 0, 0, DateTimeKind.Utc), driver.Date.ToUniversalTime());
            // InfName is the file name of the INF path, here oem12.inf from
            // C:\Windows\INF\oem12.inf.
            Assert.Equal("oem12.inf", driver.InfName);
        }

        [Fact]
        public void EnumLocalPorts()
        {
            Write("ports.txt", "COM1:\tLocal Port\tLocal Port\t3\nIP_Office\tStandard TCP/IP Port\tTCP/IP\t1\n");

            var ports = Printer.EnumLocalPorts();

            Assert.Equal(new[] { "COM1:", "IP_Office" }, ports.Select(p => p.Name));
            Assert.Equal("Standard TCP/IP Port", ports[1].Monitor);
            Assert.Equal("TCP/IP", ports[1].Description);
            // The fourth column holds the PortType bits: 3 is WRITE | READ (1 + 2), and 1 is WRITE
            // alone.
            Assert.Equal(PortType.WRITE | PortType.READ, ports[0].Type);
            Assert.Equal(PortType.WRITE, ports[1].Type);
        }

        [Fact]
        public void EnumLocalPrinterDriver()
        {
            var drivers = PrinterDriver.EnumLocalPrinterDriver();

            Assert.Equal(new[] { "Contoso PCL6", "Fabrikam Label" }, drivers.Select(d => d.Name));
            PrinterDriver driver = drivers[1];
            Assert.Equal("Fabrikam", driver.Provider);
            Assert.Equal("Windows x64", driver.Environment);
            Assert.Equal("C:\\Windows\\INF\\oem12.inf", driver.Inf);
            Assert.Equal("USBPRINT\\FabrikamLABEL", driver.HardwareID);
        }

        [Fact]
        public void SetPrinterPortMovesThePrinterAndFailsForAnUnknownOne()
        {
            // An unknown printer name returns false rather than throwing, and the move of Labels
            // shows up in a fresh enumeration.
            Assert.True(Printer.SetPrinterPort("Labels", "COM1:"));
            Assert.False(Printer.SetPrinterPort("Nobody", "COM1:"));

            Assert.Equal(new[] { "IP_Office", "COM1:" }, Printer.EnumLocalPrinters().Select(p => p.Port));
        }

        [Fact]
        public void WriteSendsTheBytesAsOneRawJobAndAnUnknownPrinterMakesNone()
        {
            // Job ids start at 1 and count only jobs that were created. The write to Nobody makes
            // no job, so the write to Labels gets id 2.
            Printer.WriteToPrinter("Office", new byte[] { 0x1b, 0x45, 0x00, 0xff });
            Printer.WriteToPrinter("Nobody", new byte[] { 1 });
            // Index 1 is Labels, because Orphan is left out of the enumeration.
            Printer.EnumLocalPrinters()[1].Write(new byte[] { 0x41 });

            Assert.Equal(new byte[] { 0x1b, 0x45, 0x00, 0xff }, File.ReadAllBytes(Path.Combine(dir, "job1.prn")));
            Assert.Equal(new byte[] { 0x41 }, File.ReadAllBytes(Path.Combine(dir, "job2.prn")));
            // Each job line gives id, printer, document name and the RAW data type.
            Assert.Equal(new[] { "1\tOffice\tJALDALIX Product Tools File\tRAW", "2\tLabels\tJALDALIX Product Tools File\tRAW" },
                File.ReadAllLines(Path.Combine(dir, "jobs.txt")));
        }

        [Fact]
        public void StatusMapsTheWmiCodeFindsAnEscapedNameAndIsUnknownForAMissingPrinter()
        {
            Write("printers.txt", "Labels\tUSB001\tFabrikam Label\t7\n\\\\server\\p\"1\tUSB002\tFabrikam Label\t4\n");
            var printers = Printer.EnumLocalPrinters();

            // The row's numeric code maps to PrinterStatus: 7 is Offline and 4 is Printing.
            Assert.Equal(PrinterStatus.Offline, printers[0].Status);
            // A name containing backslashes and a double quote must still be matched when its
            // status is looked up.
            Assert.Equal("\\\\server\\p\"1", printers[1].Name);
            Assert.Equal(PrinterStatus.Printing, printers[1].Status);
            // Status is read again on each access: after printers.txt is emptied, the already
            // enumerated Labels reports Unknown.
            Write("printers.txt", "");
            Assert.Equal(PrinterStatus.Unknown, printers[0].Status);
        }
    }
}
