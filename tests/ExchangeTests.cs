/*
 * Each test gets a fresh instance. The constructor copies the stub server's data folder into a new
 * temporary root, starts that server on a free loopback port, and writes device files whose
 * versions differ from the server's. Dispose stops the listener and deletes the root. Most tests
 * drive Synchronizer end to end and check the device folder, the server's Received folder, the
 * result message and the log. One test calls the FileExchange proxy directly for the calls
 * Synchronizer does not make.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PelsaRa.KWSLight102;
using PelsaRa.Stubs;
using Xunit;

namespace PelsaRa.Tests
{
    /// <summary>
    /// Runs the library against the exchange stand-in, started on a free loopback port with a
    /// temporary copy of its data folder; the device's files are made in a temporary folder.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Pending invoice file; the tests expect the server to store it unchanged under Received,
        /// named after its FileID.
        /// </summary>
        const string Order = "<NewInvoices><file><FileID>PDA-01-0001</FileID></file><invoice><Customer>101</Customer></invoice></NewInvoices>";

        /// <summary>
        /// A new GUID per instance, so no two test instances share files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string server, device, url;
        readonly HttpListener listener;
        readonly List<string> log = new List<string>();
        readonly Synchronizer sync;
        readonly CommunicatorData data;

        public ExchangeTests()
        {
            server = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            device = Directory.CreateDirectory(Path.Combine(root, "device")).FullName;
            // Climbs four levels from the test output directory to the stub's data folder, so this
            // depends on where the build puts its output.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ExchangeServer/data")))
                File.Copy(f, Path.Combine(server, Path.GetFileName(f)));
            // FreePort releases the port before the server binds it, so the port is only known to
            // be free at that moment.
            url = "http://127.0.0.1:" + FreePort() + "/light102";
            // HttpListener prefixes must end with a slash.
            listener = ExchangeServer.Start(url + "/", server);
            // Collects every message the Synchronizer logs, so tests can assert on how many there
            // were.
            sync = new Synchronizer(log.Add);

            // The first line of each text file is its version; these differ from the server's, so
            // the server sends every requested file back.
            foreach (string name in new[] { "Price", "Balance", "Customers", "Debts" })
                File.WriteAllText(Path.Combine(device, name + ".txt"), "2026-11-01\n");
            File.WriteAllText(Path.Combine(device, "Users.xml"), "<Users><file><FileID>2026-11-01</FileID></file></Users>");
            File.WriteAllText(Path.Combine(device, "NewInvoices.xml"), Order);
            data = Example.Program.DeviceData(url, device);
            // The pending new-customers file starts as a copy of the empty template.
            File.Copy(data.CustomersTemplFilePath, data.NewCustomersXMLFilePath);
        }

        public void Dispose()
        {
            // Closing the listener makes the server thread's GetContext throw, which ends that
            // thread.
            listener.Close();
            Directory.Delete(root, true);
        }

        static int FreePort()
        {
            // Port 0 lets the system pick any free loopback port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        string Device(string name) { return File.ReadAllText(Path.Combine(device, name)); }
        string Server(string name) { return File.ReadAllText(Path.Combine(server, name)); }

        FileExchange Service()
        {
            FileExchange service = new FileExchange();
            // Points the proxy at this test's server by replacing the default host part of its
            // URL; if that text is absent, the URL is left unchanged.
            service.Url = service.Url.Replace("http://localhost/light102", url);
            return service;
        }

        [Fact]
        public void CheckIISAliveAnswersOrReportsTheConnectionError()
        {
            DataExchangeResult alive = sync.CheckIISAlive(url, "PDA-01", "1.0.2");
            Assert.True(alive.Success);
            Assert.Contains("PDA-01", alive.Message);
            Assert.Contains("1.0.2", alive.Message);
            // A successful check logs nothing.
            Assert.Empty(log);

            // A new free port with nothing listening, so the connection fails and exactly one
            // message is logged.
            DataExchangeResult dead = sync.CheckIISAlive("http://127.0.0.1:" + FreePort() + "/light102", "PDA-01", "1.0.2");
            Assert.False(dead.Success);
            Assert.Contains("Ошибка соединения", dead.Message);
            Assert.Single(log);
        }

        [Fact]
        public void DoDataExchangeSendsTheOrderAndWritesTheReceivedFiles()
        {
            DataExchangeResult result = sync.DoDataExchange(true, true, data, "1.0.2", "PDA-01");
            Assert.True(result.Success, result.Message);
            Assert.Equal(Order, Server("Received/NewInvoices_PDA-01-0001.xml"));
            foreach (string name in new[] { "Price.txt", "Balance.txt", "Customers.txt", "Debts.txt", "Users.xml" })
                Assert.Equal(Server(name), Device(name));
            // After the order is sent, the device's pending invoices are reset to the template.
            Assert.Equal(File.ReadAllText(data.InvoicesTemplFilePath), Device("NewInvoices.xml"));
            Assert.Contains("прайс; остатки; данные задолженностей; список пользователей", result.Message);
            // The device now holds the server's versions, so nothing is sent again.
            Assert.DoesNotContain("прайс", sync.DoDataExchange(true, true, data, "1.0.2", "PDA-01").Message);
        }

        [Fact]
        public void DoDataExchangeWithoutPriceBalanceKeepsThem()
        {
            // With the price-and-balance flag off, those two device files keep their old version
            // line while customers is still replaced.
            Assert.True(sync.DoDataExchange(false, true, data, "1.0.2", "PDA-01").Success);
            Assert.Equal("2026-11-01\n", Device("Price.txt"));
            Assert.Equal("2026-11-01\n", Device("Balance.txt"));
            Assert.Equal(Server("Customers.txt"), Device("Customers.txt"));
        }

        [Fact]
        public void DoDataExchangeRefusedKeepsThePendingOrder()
        {
            CommunicatorData noSchema = data;
            // A schema path that does not exist makes the exchange fail before anything is sent.
            noSchema.DataContainerXSD = Path.Combine(root, "missing.xsd");
            DataExchangeResult result = sync.DoDataExchange(true, true, noSchema, "1.0.2", "PDA-01");
            Assert.False(result.Success);
            Assert.Contains("Данные не были обновлены", result.Message);
            Assert.Equal(Order, Device("NewInvoices.xml"));
            Assert.False(Directory.Exists(Path.Combine(server, "Received")));

            // An order that can't be read is not sent without its content.
            using (new FileStream(data.NewInvoicesXMLFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.False(sync.DoDataExchange(true, true, data, "1.0.2", "PDA-01").Success);
            Assert.Equal(Order, Device("NewInvoices.xml"));
            Assert.False(Directory.Exists(Path.Combine(server, "Received")));
        }

        [Fact]
        public void DoDataExchangeThatCannotResetThePendingOrderStillWritesTheReceivedFiles()
        {
            CommunicatorData noTemplate = data;
            // Without the template, the pending order cannot be reset, yet the exchange still
            // succeeds and the received files are written.
            noTemplate.InvoicesTemplFilePath = Path.Combine(root, "missing.xml");
            DataExchangeResult result = sync.DoDataExchange(true, true, noTemplate, "1.0.2", "PDA-01");
            Assert.True(result.Success, result.Message);
            Assert.Equal(Server("Price.txt"), Device("Price.txt"));
        }

        [Fact]
        public void DoDataExchangeWithoutServerFailsAndLogs()
        {
            CommunicatorData nowhere = data;
            // Nothing listens on this port.
            nowhere.URL = "http://127.0.0.1:" + FreePort() + "/light102";
            Assert.False(sync.DoDataExchange(true, true, nowhere, "1.0.2", "PDA-01").Success);
            Assert.Equal(Order, Device("NewInvoices.xml"));
            Assert.NotEmpty(log);
        }

        [Fact]
        public void ProxyCallsThatSynchronizerDoesNotMake()
        {
            FileExchange service = Service();
            // No device list is stored for this manager yet, so the ID is empty.
            Assert.Equal("", service.GetDeviceListID("M1"));
            Assert.True(service.SetDeviceList("M1", Encoding.UTF8.GetBytes("v7\nPDA-01\n")));
            // The list's ID is the trimmed first line of the uploaded content.
            Assert.Equal("v7", service.GetDeviceListID("M1"));

            DataSet files = service.GetFilesAndIDs("M1");
            Assert.Equal("2026-12-01", files.Tables["IDs"].Rows[0]["PriceID"]);
            Assert.Equal(File.ReadAllBytes(Path.Combine(server, "Users.xml")), (byte[])files.Tables["Files"].Rows[0]["Users"]);

            DataSet items = new DataSet();
            // Builds the tables from the shipped schema so their layout matches what the server
            // reads.
            Assert.True(new CIOProcessorMobile().DSReadingSchema(ref items, data.DataContainerXSD));
            // Values fill the columns in order; the saved name NewCustomers_C1 shows the first
            // column is the ID.
            items.Tables["NewCustomers"].Rows.Add("C1", Encoding.UTF8.GetBytes("<NewCustomers/>"));
            Assert.Contains("NewCustomers 1", service.SetNewItems("M1", items));
            Assert.Equal("<NewCustomers/>", Server("Received/NewCustomers_C1.xml"));

            // Exercises the proxy's asynchronous Begin/End pair for the availability check.
            Assert.True(service.EndHelloWorld(service.BeginHelloWorld("PDA-01", "1.0.2", null, null)).bSuccess);
        }
    }
}
