using System.Linq;
using System.ServiceModel;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// S1: the AFM Enterprise Server starts the way AFMWindowsService starts it (settings, start-up summary, MYOB cache, endpoint)
    /// and answers a WCF client on this machine (the shared ServerFixture). Needs the MYOB stand-in's setup (stubs/Myob/setup.sh).
    /// </summary>
    [Collection("Server")]
    public class ServerStartTests
    {
        private readonly ServerFixture server;

        public ServerStartTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ServiceStartsFromTheSettingsFillsTheCacheAndAnswersPing()
        {
            // The host must already be open; the shared fixture opens it once for every test in
            // the "Server" collection.
            Assert.Equal(CommunicationState.Opened, server.Host.State);
            Assert.Contains("-- AFM Service started", server.StartLog);
            Assert.Contains("Port number:        " + server.Port, server.StartLog);
            // A failed cache refresh shows only in the start log, so the log is the place to catch
            // it.
            Assert.DoesNotContain("Failed to refresh the MYOB cache", server.StartLog);

            Assert.True(server.Client.Ping());
            Assert.Contains("Citizen, Jane", server.Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
        }
    }
}
