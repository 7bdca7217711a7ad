using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;

namespace fennevia.AFM.Service
{
	/// <summary>
	/// AFM Enterprise Service class
	/// </summary>
	public class AFMWindowsService : ServiceBase
	{
		/// <summary>
		/// Service host
		/// </summary>
		public ServiceHost serviceHost = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="AFMWindowsService"/> class
		/// </summary>
		public AFMWindowsService()
		{
			// Service name
			this.ServiceName = "AFMService";
		}

		/// <summary>
		/// Service entry point
		/// </summary>
		public static void Main()
		{
			// Run blocks the calling thread until the service stops and hands control to the
			// service control manager.
			ServiceBase.Run(new AFMWindowsService());
		}

		/// <summary>
		/// Service start
		/// </summary>
		/// <param name="args">Arguments</param>
		protected override void OnStart(string[] args)
		{
			// Open the windows event log
			EventLog eventLog = new EventLog("Application");
			eventLog.Source = "AFMService";

			// Get configuration variables
			string serverName = fennevia.AFM.Myob.ConfigHelper.ServerName;
			// These are read before the try, so an error here leaves OnStart without any event log
			// entry.
			int serverPort = fennevia.AFM.Myob.ConfigHelper.ServerPort;
			try
			{
				// Start
				eventLog.WriteEntry("AFM Enterprise Server is starting");

				// Time it takes to start
				try
				{
					// Asks for up to 600000 ms (10 minutes) before the service control manager
					// treats the start as hung.
					this.RequestAdditionalTime(600000);
				}
				catch (NotImplementedException)
				{
					// mono-service does not implement it
				}

				// If the service host has already been started, close it first before starting/restarting again
				if (this.serviceHost != null)
				{
					// Closing first releases the old listener before a new host binds the same
					// address.
					this.serviceHost.Close();
				}

				// Start up
				eventLog.WriteEntry(String.Format("AFM Enterprise Server: Creating service host on http://{0}:{1}", serverName, serverPort));
				// Passing an object rather than a type makes this one AFMService instance serve
				// every call, and WCF accepts that only for a single-instance service.
				this.serviceHost = new ServiceHost(new fennevia.AFM.Server.AFMService(), new Uri(String.Format("http://{0}:{1}/AFMService", serverName, serverPort), UriKind.Absolute));
				this.serviceHost.AddServiceEndpoint(typeof(IAFMService), new WSHttpBinding(SecurityMode.None) { MaxReceivedMessageSize = 4194304, ReaderQuotas = { MaxStringContentLength = 4194304, MaxArrayLength = 4194304 } }, ""); // requests up to 4 MB (the .NET default request limit)
				eventLog.WriteEntry(String.Format("AFM Enterprise Server: Opening service host on http://{0}:{1}", serverName, serverPort));
				this.serviceHost.Open();
				eventLog.WriteEntry(String.Format("AFM Enterprise Server started on http://{0}:{1}", serverName, serverPort));
			}
			catch (Exception e)
			{
				// The error is logged and not rethrown, so OnStart returns normally even when the
				// host never opened.
				eventLog.WriteEntry(String.Format("AFM Enterprise Server failed to start on http://{0}:{1}. Error: {2}", serverName, serverPort, e.ToString()));
			}
		}
	}
}
