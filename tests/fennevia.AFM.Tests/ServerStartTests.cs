using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;
using fennevia.AFM.Service;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// S1: the AFM Enterprise Server starts the way AFMWindowsService starts it (settings, start-up summary, MYOB cache, endpoint)
    /// and answers a WCF client on this machine. Needs the MYOB stand-in's setup (stubs/Myob/setup.sh).
    /// </summary>
    [Collection("Settings file")]
    public class ServerStartTests
    {
        private class StartedService : AFMWindowsService
        {
            public void Start() { OnStart(new string[0]); }
        }

        [Fact]
        public void ServiceStartsFromTheSettingsFillsTheCacheAndAnswersPing()
        {
            string companyFile = MakeCompanyFile();
            int port = FreePort();
            ConfigHelper.ServerName = "localhost";
            ConfigHelper.ServerPort = port;
            ConfigHelper.MyobDriver = "MYOAU1001";
            ConfigHelper.MyobWriteDatafilePath = companyFile;
            ConfigHelper.MyobReadDatafilePath = companyFile;

            var service = new StartedService();
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { service.Start(); }
            finally { Console.SetOut(console); }

            var factory = new ChannelFactory<IAFMService>(new WSHttpBinding(SecurityMode.None), new EndpointAddress(String.Format("http://localhost:{0}/AFMService", port)));
            try
            {
                Assert.Equal(CommunicationState.Opened, service.serviceHost.State);
                Assert.Contains("-- AFM Service started", log.ToString());
                Assert.Contains("Port number:        " + port, log.ToString());
                Assert.DoesNotContain("Failed to refresh the MYOB cache", log.ToString());

                IAFMService client = factory.CreateChannel();
                Assert.True(client.Ping());
                Assert.Equal(new[] { "Start Test Pty Ltd" }, client.GetAllMyobCacheCustomerCards().Select(card => card.Name).ToArray());
            }
            finally
            {
                factory.Abort();
                service.serviceHost.Close();
            }
        }

        /// <summary>
        /// A company file with the MYOB stand-in's schema (through sqlite3, as stubs/Myob/setup.sh makes one) and one customer card
        /// </summary>
        private static string MakeCompanyFile()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AFM.slnx")))
                root = Path.GetDirectoryName(root);
            string file = Path.Combine(Path.GetTempPath(), "afm-start-" + Guid.NewGuid().ToString("N") + ".myo");
            var sqlite = Process.Start(new ProcessStartInfo("sqlite3", file) { RedirectStandardInput = true, UseShellExecute = false });
            sqlite.StandardInput.Write(File.ReadAllText(Path.Combine(root, "stubs", "Myob", "schema.sql")) +
                "\nINSERT INTO TermsOfPayment VALUES ('C.O.D', 'Cash on delivery');" +
                "\nINSERT INTO Terms (TermsID, TermsOfPaymentID, BalanceDueDays, BalanceDueDate) VALUES (1, 'C.O.D', 0, 0);" +
                "\nINSERT INTO Customers (CardRecordID, CardIdentification, Name, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance, OnHold) VALUES (7, 'CUS001', 'Start Test Pty Ltd', 'N', 'N', 1, 1, 0, 0, 'N');\n");
            sqlite.StandardInput.Close();
            sqlite.WaitForExit();
            return file;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
