/*
 * Prints three tab-separated listings to the console: local printers with their port, driver and
 * status, then ports, then drivers. Each list is sorted in place with its element type's default
 * comparison before printing.
 */
using System;
using System.Collections.Generic;
using JALDALIX.Management;

namespace PrinterList
{
    /// <summary>
    /// Lists the local printers, ports and printer drivers, each sorted by name.
    /// </summary>
    class Program
    {
        static void Main()
        {
            List<Printer> printers = Printer.EnumLocalPrinters();
            printers.Sort();
            Console.WriteLine("Printers:");
            foreach ( Printer printer in printers )
            {
                Console.WriteLine("  {0}\tport {1}\tdriver {2} {3}\t{4}", printer.Name, printer.Port, printer.Driver.Name, printer.Driver.Version, printer.Status);
            }

            List<PortInfo> ports = Printer.EnumLocalPorts();
            ports.Sort();
            Console.WriteLine("Ports:");
            foreach ( PortInfo port in ports )
            {
                Console.WriteLine("  {0}\t{1}\t{2}\t{3}", port.Name, port.Monitor, port.Description, port.Type);
            }

            // The driver enumeration is copied into a new List so it can be sorted in place like
            // the other two lists.
            List<PrinterDriver> drivers = new List<PrinterDriver>(PrinterDriver.EnumLocalPrinterDriver());
            drivers.Sort();
            Console.WriteLine("Drivers:");
            foreach ( PrinterDriver driver in drivers )
            {
                // The date is printed as year-month-day, for example 2019-11-05, with no time
                // part.
                Console.WriteLine("  {0}\t{1}\t{2}\t{3:yyyy-MM-dd}\t{4}", driver.Name, driver.Provider, driver.Version, driver.Date, driver.InfName);
            }
        }
    }
}
