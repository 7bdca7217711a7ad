/*
 * Builds a temporary SQLite company file from the schema and sample scripts plus the chart rows
 * below. It then points the process-wide ConfigHelper settings at that file and at a free loopback
 * port, and runs the service's OnStart inside the test process while capturing console output.
 * Finally it opens a WSHttpBinding channel to the service. xUnit creates one instance for the
 * "Server" collection, so every test shares the host, the client and the file. Reload lets a test
 * apply changed settings and then waits for the cache to fill again. Dispose aborts the channel
 * factory, closes the host and deletes the file.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;
using fennevia.AFM.Service;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// Server tests share one AFM server: ConfigHelper's settings are process-wide, so these tests never run in parallel
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// Hosts the AFM service once, the way AFMWindowsService starts it, on a free localhost port, over a company file made from
    /// the MYOB stand-in's schema and sample (stubs/Myob) and the data below, and gives a WCF client to it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Subclass whose Start runs OnStart with an empty argument array, so the service starts
        /// inside the test process and reads the ConfigHelper values set here.
        /// </summary>
        private class StartedService : AFMWindowsService
        {
            public void Start() { OnStart(new string[0]); }
        }

        private readonly StartedService service = new StartedService();
        /// <summary>
        /// Kept so that Dispose can abort it; Client is a channel created from it.
        /// </summary>
        private readonly ChannelFactory<IAFMService> factory;

        public string CompanyFile { get; private set; }
        public int Port { get; private set; }
        /// <summary>
        /// Console output written while OnStart ran, which the start-up test searches for the
        /// summary lines.
        /// </summary>
        public string StartLog { get; private set; }
        public IAFMService Client { get; private set; }
        public ServiceHost Host { get { return service.serviceHost; } }

        public ServerFixture()
        {
            // Every ConfigHelper setting is assigned before service.Start, because starting reads
            // them. The read and write paths name the same file, so data the service writes is
            // also what it reads back.
            CompanyFile = MakeCompanyFile();
            Port = FreePort();
            ConfigHelper.ServerName = "localhost";
            ConfigHelper.ServerPort = Port;
            ConfigHelper.MyobDriver = "MYOAU1001";
            ConfigHelper.MyobWriteDatafilePath = CompanyFile;
            ConfigHelper.MyobReadDatafilePath = CompanyFile;
            ConfigHelper.EncryptedLinkPassword = "";
            ConfigHelper.TrialLicense = "";
            ConfigHelper.Registrations = "<AFMRegistrations />";

            // Console is redirected only around Start, and the finally block puts the original
            // writer back even if Start throws, so later output is not swallowed.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { service.Start(); }
            finally { Console.SetOut(console); }
            StartLog = log.ToString();

            // The address is the path AFMService on the chosen port, with no transport or message
            // security on the binding.
            factory = new ChannelFactory<IAFMService>(new WSHttpBinding(SecurityMode.None), new EndpointAddress(String.Format("http://localhost:{0}/AFMService", Port)));
            Client = factory.CreateChannel();
        }

        public void Dispose()
        {
            // Abort ends the factory's channels at once instead of waiting for them to close
            // gracefully.
            factory.Abort();
            // serviceHost is checked for null because OnStart may not have created a host.
            if (service.serviceHost != null)
                service.serviceHost.Close();
            // Deletes only the shared file; copies made by tests live under other names.
            File.Delete(CompanyFile);
        }

        /// <summary>
        /// Reloads the settings and waits for the background cache refresh (custom lists are refreshed last)
        /// </summary>
        public void Reload()
        {
            // Polls until GetMyobCustomLists returns entries, sleeping 100 ms between checks.
            // Every 50th check (about every 5 s) it forces RefreshEntireCache. The assertion fails
            // when i reaches 300, which gives at most 299 sleeps, roughly 30 s.
            Client.ReloadConfiguration();
            for (int i = 1; !Client.GetMyobCustomLists().Any(); i++)
            {
                Assert.True(i < 300, "The cache was not refreshed after the reload");
                if (i % 50 == 0)
                    Client.RefreshEntireCache();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A date n months from today as MYOB stores it
        /// </summary>
        public static string MonthsFromToday(int months)
        {
            // AddMonths clamps the day to the last day of a shorter month, and the format gives
            // four-digit year, month and day joined by hyphens.
            return DateTime.Today.AddMonths(months).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Runs SQL straight on a company file (the MYOB stand-in's SQLite file)
        /// </summary>
        public static void Execute(string companyFile, string sql)
        {
            // Opens a fresh ODBC connection through the SQLite3 driver for each call; the using
            // block closes it even when the statement throws.
            using (var connection = new OdbcConnection("DRIVER={SQLite3};DATABASE=" + companyFile))
            {
                connection.Open();
                new OdbcCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The MYOB stand-in's schema and sample data (stubs/Myob) plus card 40 (customer) and 41 (supplier) with sales and purchases dated from today:
        /// sale 101 this month (paid), 102 three months ago, 103 eleven months ago, 104 a quote this month, 105 next month, 106 thirteen months ago
        /// </summary>
        private static string MakeCompanyFile()
        {
            // Placeholders are {0} SaleID, {1} card, {2} invoice number padded to eight digits
            // (101 becomes 00000101), {3} used for both Date and InvoiceDate, {4} TotalLines, {5}
            // TotalTax, {6} TotalPaid, {7} OutstandingBalance and {8} InvoiceStatusID. The other
            // seven of the seventeen columns are fixed literals.
            string sale = "({0}, {1}, '{2:00000000}', '', '{3}', '{3}', {4}, {5}, {6}, {7}, 'I', '{8}', 7, 1, 1, NULL, 1)";
            // {0} fills both PurchaseID and the eight-digit PurchaseNumber, and the card is always
            // 41. {2}, {3} and {4} are OutstandingBalance, TotalLines and TotalTax, so purchase
            // 101 owes 330 = 300 + 30.
            string purchase = "({0}, 41, '{1}', '{0:00000000}', '', 0, {2}, {3}, {4}, 'O', 1)";
            var data = new StringBuilder();
            // CurrentBalance 385 equals the outstanding balances of sales 101 to 106: 0 + 220 + 55
            // + 0 + 33 + 77. The supplier's 440 likewise equals 330 + 44 + 66.
            data.AppendLine("INSERT INTO Customers (CardRecordID, CardIdentification, Name, LastName, FirstName, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance, OnHold) VALUES (40, 'CUS040', 'Chart Test Pty Ltd', 'Chart Test Pty Ltd', '', 'N', 'N', 1, 3, 0, 385, 'N');");
            data.AppendLine("INSERT INTO Suppliers (CardRecordID, CardIdentification, Name, LastName, FirstName, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance) VALUES (41, 'SUP041', 'Chart Supplies Pty Ltd', 'Chart Supplies Pty Ltd', '', 'N', 'N', 1, 3, 0, 440);");
            // Each sale's lines plus tax give its tax-inclusive total, for example 200 + 20 = 220
            // for sale 102. Sale 101 is fully paid and quote 104 owes nothing.
            data.AppendLine("INSERT INTO Sales (SaleID, CardRecordID, InvoiceNumber, CustomerPONumber, Date, InvoiceDate, TotalLines, TotalTax, TotalPaid, OutstandingBalance, InvoiceTypeID, InvoiceStatusID, SalesPersonID, CurrencyID, ShippingMethodID, CostCentreID, FreightTaxCodeID) VALUES " + String.Join(", ",
                String.Format(sale, 101, 40, 101, MonthsFromToday(0), 100, 10, 110, 0, "C"), String.Format(sale, 102, 40, 102, MonthsFromToday(-3), 200, 20, 0, 220, "O"),
                String.Format(sale, 103, 40, 103, MonthsFromToday(-11), 50, 5, 0, 55, "O"), String.Format(sale, 104, 40, 104, MonthsFromToday(0), 1000, 100, 0, 0, "Q"),
                String.Format(sale, 105, 40, 105, MonthsFromToday(1), 30, 3, 0, 33, "O"), String.Format(sale, 106, 40, 106, MonthsFromToday(-13), 70, 7, 0, 77, "O")) + ";");
            // Only sale 101's line carries a job, which the read tests expect back as sale 101's
            // single job.
            data.AppendLine("INSERT INTO SaleLines (SaleLineID, SaleID, LineNumber, Description, TaxInclusiveAmount, JobID) VALUES (101, 101, 1, 'Chart desk', 110, 2), (102, 102, 1, 'Chart paper', 220, NULL), " +
                "(103, 103, 1, 'Chart desk', 55, NULL), (104, 104, 1, 'Chart desk quote', 1100, NULL), (105, 105, 1, 'Chart paper', 33, NULL), (106, 106, 1, 'Chart paper', 77, NULL);");
            // Quantity times unit price gives each total, for example sale 102: 20 × 10 = 200
            // excluding tax and 20 × 11 = 220 including tax.
            data.AppendLine("INSERT INTO ItemSaleLines (ItemSaleLineID, SaleLineID, SaleID, LineNumber, Description, TaxExclusiveTotal, TaxInclusiveTotal, TaxCodeID, JobID, LocationID, Quantity, ItemID, Discount, TaxExclusiveUnitPrice, TaxInclusiveUnitPrice) VALUES " +
                "(101, 101, 101, 1, 'Chart desk', 100, 110, 1, 2, 1, 1, 1, 0, 100, 110), (102, 102, 102, 1, 'Chart paper', 200, 220, 1, NULL, 1, 20, 3, 0, 10, 11), (103, 103, 103, 1, 'Chart desk', 50, 55, 1, NULL, 1, 1, 1, 0, 50, 55), " +
                "(104, 104, 104, 1, 'Chart desk quote', 1000, 1100, 1, NULL, 1, 2, 1, 0, 500, 550), (105, 105, 105, 1, 'Chart paper', 30, 33, 1, NULL, 1, 3, 3, 0, 10, 11), (106, 106, 106, 1, 'Chart paper', 70, 77, 1, NULL, 1, 7, 3, 0, 10, 11);");
            data.AppendLine("INSERT INTO Purchases (PurchaseID, CardRecordID, Date, PurchaseNumber, SupplierInvoiceNumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, PurchaseStatusID, CurrencyID) VALUES " +
                String.Join(", ", String.Format(purchase, 101, MonthsFromToday(-2), 330, 300, 30), String.Format(purchase, 102, MonthsFromToday(1), 44, 40, 4), String.Format(purchase, 103, MonthsFromToday(-11), 66, 60, 6)) + ";");
            data.AppendLine("INSERT INTO PurchaseLines (PurchaseLineID, PurchaseID, Description, TaxInclusiveAmount, JobID) VALUES (101, 101, 'Chart chairs', 330, NULL), (102, 102, 'Chart desk', 44, NULL), (103, 103, 'Chart chairs', 66, NULL);");
            // These rows are keyed by PurchaseLineID alone and give each purchase line its
            // quantity and item.
            data.AppendLine("INSERT INTO ItemPurchaseLines (PurchaseLineID, Quantity, ItemID) VALUES (101, 3, 2), (102, 1, 1), (103, 1, 2);");
            return NewCompanyFile("afm-server-", data.ToString());
        }

        /// <summary>
        /// A new company file in the temp folder: the MYOB stand-in's schema and sample data (stubs/Myob), then the given SQL
        /// </summary>
        internal static string NewCompanyFile(string prefix, string sql)
        {
            // A GUID in N format (32 hex digits, no hyphens) keeps the name distinct from other
            // fixture files and from the copies tests make.
            string file = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + ".myo");
            // With -bail, sqlite3 stops at the first failing statement and exits non-zero, which
            // the assertion below turns into a test failure. The path is quoted so a temp folder
            // with spaces still works.
            var sqlite = Process.Start(new ProcessStartInfo("sqlite3", "-bail \"" + file + "\"") { UseShellExecute = false, RedirectStandardInput = true });
            // Schema first, then sample data, then the caller's SQL, so the extra rows go into
            // tables that already exist.
            sqlite.StandardInput.Write(File.ReadAllText(Path.Combine(Root, "stubs", "Myob", "schema.sql")) + File.ReadAllText(Path.Combine(Root, "stubs", "Myob", "sample.sql")) + sql);
            // Closing standard input ends sqlite3's script; without it, WaitForExit would block
            // forever.
            sqlite.StandardInput.Close();
            sqlite.WaitForExit();
            Assert.Equal(0, sqlite.ExitCode);
            return file;
        }

        /// <summary>
        /// The folder of AFM.slnx
        /// </summary>
        internal static string Root
        {
            get
            {
                // Walks up from the test assembly's folder one parent at a time until a folder
                // holds AFM.slnx.
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "AFM.slnx")))
                    root = Path.GetDirectoryName(root);
                return root;
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // straight away so the service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
