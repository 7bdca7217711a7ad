using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using fennevia.AFM.Myob;
using fennevia.AFM.Shared;
using fennevia.AFM.ServerAdmin;
using fennevia.AFM.ServerAdmin.AFMService;
using fennevia.AFM.ServerAdmin.AFMRegistrationService;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// The Server Administrator's rules that run under Mono (003): options through the settings file, the server and licence server connections.
    /// </summary>
    [Collection("Settings file")]
    public class ServerAdminTests
    {
        // A1/A2: what the admin saves loads back, twice over, and the passwords stay in the form the server decrypts or compares
        [Fact]
        public void OptionsSaveAndLoadBackThroughTheSettingsFile()
        {
            // The settings file sits beside the assembly. Its text is kept so that the finally
            // block can put it back.
            string configPath = typeof(ConfigHelper).Assembly.Location + ".config";
            string before = File.Exists(configPath) ? File.ReadAllText(configPath) : null;
            try
            {
                var options = new AFMServerOptions();
                // Loading first means options not set here keep their stored values.
                options.LoadFromConfiguration();
                options.MyobExecutablePath = "C:\\MYOB\\myobp.exe";
                options.MaximumConnections = 5;
                Assert.Equal(5, options.Clone().MaximumConnections);
                options.MyobWriteDatafilePath = "/data/clearwater.myo";
                // The string "25" must read back as the number of minutes.
                options.RefreshInterval = "25";
                options.AutoLinkMode = 2;
                // Only the time of day is kept, so the date part is irrelevant.
                options.ActProcessorRunTime = new DateTime(1, 1, 1, 18, 30, 0);
                options.EncryptedMyobPassword = AFMSecurity.Encrypt("myob-pw", "");
                options.ActDatabasePassword = AFMSecurity.Encrypt("act-pw", "");
                options.EncryptedLinkPassword = AFMSecurity.Encrypt("link-pw", "<LINK_PASSWORD_KEY>");
                options.SaveToConfiguration();

                var loaded = new AFMServerOptions();
                loaded.LoadFromConfiguration();
                // Saving a loaded set again must change nothing. The asserts below check the
                // second save.
                loaded.SaveToConfiguration();

                Assert.Equal(5, loaded.MaximumConnections);
                Assert.Equal("/data/clearwater.myo", loaded.MyobWriteDatafilePath);
                Assert.Equal(25, loaded.RefreshIntervalMinutes);
                Assert.Equal(2, loaded.AutoLinkMode);
                Assert.Equal("18:30", loaded.ActProcessorRunTime.ToString("HH:mm"));
                Assert.Equal("myob-pw", AFMSecurity.Decrypt(ConfigHelper.MyobPassword, ""));
                Assert.Equal("act-pw", AFMSecurity.Decrypt(ConfigHelper.ActDatabasePassword, ""));
                // This compares the encrypted forms, which relies on Encrypt giving the same
                // output for the same input.
                Assert.Equal(AFMSecurity.Encrypt("link-pw", "<LINK_PASSWORD_KEY>"), ConfigHelper.EncryptedLinkPassword);
            }
            finally
            {
                if (before != null)
                    File.WriteAllText(configPath, before);
                else
                    File.Delete(configPath);
            }
        }

        // A5: the licence server's refusal reaches the admin as the AFMFault the registration window shows
        [Fact]
        public void LicenceServerRefusalArrivesAsAFMFault()
        {
            // A fixed port, apart from the running server's.
            const string address = "http://localhost:65211/AFMRegistrationService";
            ServiceHost licenceServer = fennevia.AFM.LicenceServer.Program.Open(address);
            try
            {
                var client = new AFMRegistrationServiceClient(new WSHttpBinding(SecurityMode.None), new EndpointAddress(address));

                var fault = Assert.Throws<FaultException<AFMFault>>(() => client.RegisterNewSerial(new AFMRegistrationInfo { SerialNumber = "ABCD-EFGH-JKLM-NP" }));

                // The refusal names the serial it refused.
                Assert.Contains("ABCD-EFGH-JKLM-NP", fault.Detail.Message);
            }
            finally
            {
                licenceServer.Close();
            }
        }

        // A1: no server at the configured address is reported with that address
        [Fact]
        public void ConnectingWithoutAServerNamesTheAddress()
        {
            // A port where nothing listens.
            var service = new ServiceAccess("localhost", 65219);

            // Assert.Throws needs exactly Exception, not a WCF exception type.
            var error = Assert.Throws<Exception>(() => service.ConnectToService());

            Assert.Equal("Failed to connect to the AFM Service on http://localhost:65219", error.Message);
        }
    }

    /// <summary>
    /// The Server Administrator's own copy of the server's contract (AFMServiceClient through ServiceAccess) against the running server
    /// </summary>
    [Collection("Server")]
    public class ServerAdminProxyTests
    {
        private readonly ServerFixture server;

        public ServerAdminProxyTests(ServerFixture server)
        {
            this.server = server;
        }

        // A1/A2: the admin's operations, data contracts and AFMFault reach the server's as they are named there
        [Fact]
        public void AdminProxyReadsTheServerAndReceivesItsFaults()
        {
            var service = new ServiceAccess("localhost", ServerFixture.FreePort());
            Assert.Throws<Exception>(() => service.ConnectToService());
            service.ServerPort = server.Port;                           // the next call connects again
            AFMServiceClient client = service.ServiceClient;

            // The admin's proxy must read the same registrations as the fixture's own client.
            Assert.Equal(server.Client.GetCurrentRegistrations().Select(r => r.UnlockCode), client.GetCurrentRegistrations().Select(r => r.UnlockCode));
            Assert.NotNull(client.GetProcessorStatus());
            Assert.True(client.TestCustomConnection("MYOAU1001", server.CompanyFile, "", "AFM", ""));
            // A missing company file is a fault, not a false result.
            Assert.Throws<FaultException<AFMFault>>(() => client.TestCustomConnection("MYOAU1001", "/nonexistent/folder/company.myo", "", "AFM", ""));
            service.DisconnectFromService();
        }
    }
}
