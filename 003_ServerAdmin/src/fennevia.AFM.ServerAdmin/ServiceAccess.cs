/*
 * Wraps one WCF client for the admin service at an HTTP endpoint built from ServerName and
 * ServerPort. The ServiceClient getter connects lazily on first use. ConnectToService builds the
 * binding, opens the channel and pings the service. On failure it clears the client and throws a
 * wrapped exception, so the next access retries. DisconnectFromService closes the client only when
 * it is open.
 */
using System;
using System.ServiceModel;
using fennevia.AFM.ServerAdmin.AFMService;

namespace fennevia.AFM.ServerAdmin
{
    public class ServiceAccess
    {
        #region Public Properties

        public string ServerName { get; set; }
        public int ServerPort { get; set; }
        /// <summary>
        /// Connects on first access. Because ConnectToService throws rather than returning false, a
        /// failed connection surfaces here as an exception, never as a null client.
        /// </summary>
        public AFMServiceClient ServiceClient
        {
            get
            {
                if (m_serviceClient == null)
                {
                    ConnectToService();
                }
                return m_serviceClient;
            }
        }

        #endregion

        #region Constructor

        public ServiceAccess(string serverName, int serverPort)
        {
            ServerName = serverName;
            ServerPort = serverPort;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true whenever it returns at all; every failure ends in the exception below. Each
        /// call builds a new client and replaces m_serviceClient.
        /// </summary>
        public bool ConnectToService()
        {
            try
            {
                var binding = new WSHttpBinding(SecurityMode.None);
                // Sending, opening and closing each allow 5 minutes, and waiting for a reply
                // allows 10, so long service calls are not cut off early.
                binding.SendTimeout = TimeSpan.FromMinutes(5.0);
                binding.ReceiveTimeout = TimeSpan.FromMinutes(10.0);
                binding.OpenTimeout = TimeSpan.FromMinutes(5.0);
                binding.CloseTimeout = TimeSpan.FromMinutes(5.0);
                // Every size and reader quota is raised to Int32.MaxValue so that large replies,
                // such as full card or item lists, are not rejected by the binding's default
                // limits.
                binding.MaxBufferPoolSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.ReaderQuotas.MaxDepth = Int32.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
                binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;

                string remoteAddress = String.Format("http://{0}:{1}/AFMService", ServerName, ServerPort);
                m_serviceClient = new AFMServiceClient(binding, new EndpointAddress(remoteAddress));
                // Ping forces a real round trip. An unreachable server therefore fails inside this
                // try block instead of on the caller's first real operation.
                m_serviceClient.Open();
                m_serviceClient.Ping();

                return true;
            }
            catch (Exception error)
            {
                // Reset so that ServiceClient sees null and tries again, instead of handing out a
                // client that never completed the handshake.
                m_serviceClient = null;
                throw new Exception(String.Format("Failed to connect to the AFM Service on http://{0}:{1}", ServerName, ServerPort), error);
            }
        }

        public void DisconnectFromService()
        {
            try
            {
                // Close is attempted only on an Opened client, so a null, faulted or already
                // closed client is left as it is. The field is not reset here, so a later
                // ServiceClient access returns this same client rather than reconnecting.
                if ((m_serviceClient != null) && (m_serviceClient.State == CommunicationState.Opened))
                {
                    m_serviceClient.Close();
                }
            }
            catch (Exception error)
            {
                throw new Exception("Failed to disconnect from the AFM Service", error);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Null until a connection succeeds, and set back to null after a failed one.
        /// </summary>
        private AFMServiceClient m_serviceClient;

        #endregion
    }
}
