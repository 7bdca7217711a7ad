/*
 * Builds and holds one WCF client for the AFM service, using a WSHttpBinding with security mode
 * None and an address read from ClientConfig. ServiceClient connects lazily on first read.
 * ConnectToService can also be called directly, which replaces the held client.
 * DisconnectFromService closes the client when it is open. A failed connection clears the held
 * client and rethrows the error wrapped, so the next ServiceClient read tries again.
 */
namespace fennevia.AFM.Client
{
    using System;
    using System.ServiceModel;

    using fennevia.AFM.Client.AFMService;
    using fennevia.AFM.Shared;

    /// <summary>
    /// Provides access to the AFM messenging service
    /// </summary>
    public class ServiceAccess
    {
        private AFMServiceClient m_serviceClient = null;
        public AFMServiceClient ServiceClient
        {
            get 
            {
                // If the connection fails, ConnectToService throws, so this getter either returns
                // an opened client or propagates the wrapped exception.
                if (this.m_serviceClient==null)
                {
                    this.ConnectToService();
                }
                return m_serviceClient; 
            }
        }

        /// <summary>
        /// Connect to the AFM Service
        /// </summary>
        public bool ConnectToService()
        {
            try
            {
                // Long timeouts and maximum message sizes, together with the reader quotas below,
                // stop large replies from being rejected by the default WCF limits.
                var binding = new WSHttpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromMinutes(5), ReceiveTimeout = TimeSpan.FromMinutes(30), OpenTimeout = TimeSpan.FromMinutes(5), CloseTimeout = TimeSpan.FromMinutes(5), MaxBufferPoolSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue };

                binding.ReaderQuotas.MaxDepth = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

                string serverName = ClientConfig.ServerName;
                var serverPort = ClientConfig.ServerPort;

                // An empty server name falls back to localhost, and that value is saved to
                // ClientConfig so later reads see it.
                if (string.IsNullOrEmpty(serverName))
                {
                    serverName = "localhost";
                    ClientConfig.ServerName = serverName;
                }

                // The address is http host:port/AFMService when a port is configured, otherwise
                // host/AFMService on the default port.
                var endpointAddressString = !string.IsNullOrEmpty(serverPort)
                                                ? string.Format("http://{0}:{1}/AFMService", serverName, serverPort)
                                                : string.Format("http://{0}/AFMService", serverName);

                var endpointAddress = new EndpointAddress(endpointAddressString);

                this.m_serviceClient = new AFMServiceClient(binding, endpointAddress);

                // Raises each operation's object graph limit before Open() so the opened channel
                // uses it.
                foreach (var op in m_serviceClient.Endpoint.Contract.Operations)
                {
                    var dataContractBehavior = op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                    if (dataContractBehavior != null) dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }

                this.m_serviceClient.Open();
                return true;
            }
            catch (Exception ex)
            {
                this.m_serviceClient = null;
                throw new Exception("Failed to connect to the AFM Service", ex);
            }
        }

        /// <summary>
        /// Disconnect the AFM Service
        /// </summary>
        public void DisconnectFromService()
        {
            try
            {
                if (m_serviceClient != null)
                {
                    // Only an opened client is closed. A faulted or already closed one is left
                    // alone, and the field keeps referring to the client either way.
                    if (m_serviceClient.State==CommunicationState.Opened)
                    {
                        m_serviceClient.Close();
                    }                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to disconnect from the AFM Service", ex);
            }
        }

        public AFMUser CurrentUser { get; set; }
    }
}
