/*
 * Checks the exchange service at the URL given as the first argument, then runs one data exchange
 * for the device folder given as the second, printing each result's success flag and message.
 * DeviceData builds the CommunicatorData that the exchange reads. It takes schemas and templates
 * from a Data folder beside the program, and the device's price, balance, customer, debt and user
 * files and its pending new invoices and customers from the device folder.
 */
using System;
using System.IO;

namespace PelsaRa.Example
{
    /// <summary>
    /// Does the device program's part: checks the service, then runs one exchange with the files of
    /// a device folder.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Device name passed to both calls and stored in the exchange data.
        /// </summary>
        const string PDA = "PDA-01";
        const string ReleaseID = "1.0.2";

        static void Main(string[] args)
        {
            // Both arguments are required; with fewer than two, indexing throws
            // IndexOutOfRangeException.
            string url = args[0];
            string device = args[1];
            // A missing flag means true; a present one must parse as "true" or "false" (any case),
            // or bool.Parse throws FormatException.
            bool priceBalance = args.Length < 3 || bool.Parse(args[2]);
            bool custDebts = args.Length < 4 || bool.Parse(args[3]);

            // Whatever the Synchronizer logs is printed with a "log: " prefix.
            Synchronizer sync = new Synchronizer(str => Console.WriteLine("log: " + str));
            // The check's outcome is only printed; the exchange below runs even when it failed.
            DataExchangeResult alive = sync.CheckIISAlive(url, PDA, ReleaseID);
            Console.WriteLine("CheckIISAlive: " + alive.Success + " " + alive.Message);

            CommunicatorData data = DeviceData(url, device);
            DataExchangeResult result = sync.DoDataExchange(priceBalance, custDebts, data, ReleaseID, PDA);
            Console.WriteLine("DoDataExchange: " + result.Success + " " + result.Message);
        }

        /// <summary>
        /// The schemas and templates shipped beside the library, the device's files from its folder.
        /// </summary>
        public static CommunicatorData DeviceData(string url, string device)
        {
            // Resolved from the application's base directory, so the shipped files are found
            // whatever the working directory is.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            CommunicatorData data = new CommunicatorData();
            data.URL = url;
            data.PDAName = PDA;
            data.DataContainerXSD = Path.Combine(shipped, "DataContainer.xsd");
            data.NewInvoicesXSDFilePath = Path.Combine(shipped, "NewInvoices.xsd");
            data.NewCustomersXSDFilePath = Path.Combine(shipped, "NewCustomers.xsd");
            data.UsersXSDFilePath = Path.Combine(shipped, "Users.xsd");
            data.InvoicesTemplFilePath = Path.Combine(shipped, "NewInvoicesTempl.xml");
            data.CustomersTemplFilePath = Path.Combine(shipped, "NewCustomersTempl.xml");
            data.PriceFilePath = Path.Combine(device, "Price.txt");
            data.BalanceFilePath = Path.Combine(device, "Balance.txt");
            data.CustomersFilePath = Path.Combine(device, "Customers.txt");
            data.DebtsFilePath = Path.Combine(device, "Debts.txt");
            data.UsersXMLFilePath = Path.Combine(device, "Users.xml");
            data.NewInvoicesXMLFilePath = Path.Combine(device, "NewInvoices.xml");
            data.NewCustomersXMLFilePath = Path.Combine(device, "NewCustomers.xml");
            return data;
        }
    }
}
