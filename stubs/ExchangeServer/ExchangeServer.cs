// Stand-in for the exchange web service that the library's FileExchange proxy calls: a small
// SOAP 1.1 (document/literal, wrapped) server on System.Net.HttpListener that keeps its files in
// a data folder.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using PelsaRa.KWSLight102;

namespace PelsaRa.Stubs
{
    public static class ExchangeServer
    {
        const string Ns = "http://tempuri.org/";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        // Columns of the Files table, the server's files and the IDs columns, in the same order.
        static readonly string[] FileColumns = { "Customers", "Price", "GoodsBalance", "Debts", "Users" };
        static readonly string[] FileNames = { "Customers.txt", "Price.txt", "Balance.txt", "Debts.txt", "Users.xml" };
        static readonly string[] IDColumns = { "CustomersID", "PriceID", "BalanceID", "DebtsID", "UsersID" };

        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("Listening on " + args[0] + ", data folder " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving prefix from dataFolder on a background thread and returns once it listens;
        /// Stop the returned listener to end it.
        /// </summary>
        public static HttpListener Start(string prefix, string dataFolder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    Handle(ctx, dataFolder);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Handle(HttpListenerContext ctx, string folder)
        {
            string method = "";
            object result;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlElement call = (XmlElement)doc.GetElementsByTagName("Body", SoapNs)[0].SelectSingleNode("*");
                method = call.LocalName;
                result = Call(method, call, folder);
            }
            catch (Exception e)
            {
                ctx.Response.StatusCode = 500;
                result = e.Message;
            }
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            using (XmlWriter w = XmlWriter.Create(ctx.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                if (ctx.Response.StatusCode == 500)
                {
                    w.WriteStartElement("soap", "Fault", SoapNs);
                    w.WriteElementString("faultcode", "soap:Server");
                    w.WriteElementString("faultstring", (string)result);
                }
                else
                {
                    w.WriteStartElement(method + "Response", Ns);
                    if (result is string || result is bool)
                        w.WriteElementString(method + "Result", Ns, result is bool ? XmlConvert.ToString((bool)result) : (string)result);
                    else
                        new XmlSerializer(result.GetType(), new XmlRootAttribute(method + "Result") { Namespace = Ns }).Serialize(w, result);
                }
                w.WriteEndDocument();
            }
            ctx.Response.Close();
        }

        static object Call(string method, XmlElement call, string folder)
        {
            switch (method)
            {
                case "HelloWorld":
                    return new WebMessage { bSuccess = true, Message = "Сервер доступен для КПК " + Arg(call, "strVal") + " версии " + Arg(call, "strRelID") + "." };
                case "PDAExchangeWithDownloadOptions":
                    WebMessage msg = Read<WebMessage>(call, "msg");
                    DataTable ids = msg.ds == null ? null : msg.ds.Tables["IDs"];
                    if (ids == null || ids.Rows.Count == 0)
                        return new WebMessage { Message = "В запросе нет версий файлов КПК." };
                    bool priceBalance = XmlConvert.ToBoolean(Arg(call, "PriceBalance"));
                    bool custDebts = XmlConvert.ToBoolean(Arg(call, "CustDebts"));
                    bool[] options = { custDebts, priceBalance, priceBalance, custDebts, true };
                    DataSet files = Files(folder, i => options[i] && ids.Rows[0][IDColumns[i]].ToString() != FileID(folder, i));
                    return new WebMessage { bSuccess = true, ds = files, Message = "Получено от " + Arg(call, "strVal") + ": " + SaveNewItems(msg.ds, folder) + ". " };
                case "SetNewItems":
                    return SaveNewItems(Read<DataSet>(call, "dsFromManager"), folder);
                case "SetDeviceList":
                    Directory.CreateDirectory(Path.Combine(folder, "DeviceLists"));
                    File.WriteAllBytes(DeviceListPath(call, folder), Convert.FromBase64String(Arg(call, "FileContent")));
                    return true;
                case "GetDeviceListID":
                    string path = DeviceListPath(call, folder);
                    return File.Exists(path) ? File.ReadLines(path).First().Trim() : "";
                case "GetFilesAndIDs":
                    DataSet ds = Files(folder, i => true);
                    DataTable table = ds.Tables.Add("IDs");
                    foreach (string column in IDColumns)
                        table.Columns.Add(column);
                    table.Rows.Add(Enumerable.Range(0, IDColumns.Length).Select(i => FileID(folder, i)).ToArray());
                    return ds;
            }
            throw new InvalidOperationException("Unknown method " + method);
        }

        static string Arg(XmlElement call, string name)
        {
            return call[name, Ns].InnerText;
        }

        static T Read<T>(XmlElement call, string name)
        {
            return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(name) { Namespace = Ns }).Deserialize(new XmlNodeReader(call[name, Ns]));
        }

        static string DeviceListPath(XmlElement call, string folder)
        {
            return Path.Combine(folder, "DeviceLists", Arg(call, "ManagerID") + ".txt");
        }

        /// <summary>
        /// The version of a text file is its first line; that of Users.xml the FileID of its file row.
        /// </summary>
        static string FileID(string folder, int i)
        {
            string path = Path.Combine(folder, FileNames[i]);
            if (FileNames[i] != "Users.xml")
                return File.ReadLines(path).First().Trim();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc.SelectSingleNode("/*/file/FileID").InnerText;
        }

        /// <summary>
        /// One row of the Files table holding the server's files that wanted selects, DBNull for the rest.
        /// </summary>
        static DataSet Files(string folder, Func<int, bool> wanted)
        {
            DataSet ds = new DataSet("Files");
            DataTable table = ds.Tables.Add("Files");
            foreach (string column in FileColumns)
                table.Columns.Add(column, typeof(byte[]));
            table.Rows.Add(Enumerable.Range(0, FileColumns.Length)
                .Select(i => wanted(i) ? File.ReadAllBytes(Path.Combine(folder, FileNames[i])) : (object)DBNull.Value).ToArray());
            return ds;
        }

        /// <summary>
        /// Saves the fileContent of every NewInvoices and NewCustomers row under Received/, named by
        /// table and ID, and says how many of each were saved.
        /// </summary>
        static string SaveNewItems(DataSet ds, string folder)
        {
            string received = Path.Combine(folder, "Received");
            Directory.CreateDirectory(received);
            string report = "";
            foreach (string name in new[] { "NewInvoices", "NewCustomers" })
            {
                DataTable table = ds.Tables[name];
                int count = 0;
                foreach (DataRow dr in table == null ? new DataRow[0] : table.Select())
                {
                    File.WriteAllBytes(Path.Combine(received, name + "_" + dr["ID"] + ".xml"), (byte[])dr["fileContent"]);
                    count++;
                }
                report += (report == "" ? "" : ", ") + name + " " + count;
            }
            return report;
        }
    }
}
