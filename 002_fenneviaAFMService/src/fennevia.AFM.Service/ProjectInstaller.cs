/*
 * Registers the Windows service to run as LocalSystem with automatic start, using ServInstaller
 * for the service entry so that it is started after commit. Install and Uninstall both choose the
 * service name the same way: an "afmservicename" installer parameter if one is given, otherwise
 * "AFMService". Install stores the chosen name in the saved state so that Uninstall can reuse it.
 * Before passing on to the base installer, Install also sets a flag in the service's registry Type
 * value and creates an Application event log source named after the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace fennevia.AFM.Service
{
	/// <summary>
	/// Lets installer tools such as InstallUtil find this class and run it.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller process = null;
		private ServiceInstaller service = null;
		private System.ComponentModel.IContainer components;

		public ProjectInstaller()
		{
			InitializeComponent();

			this.process = new ServiceProcessInstaller();
			this.process.Account = ServiceAccount.LocalSystem;

			// The ServInstaller subclass starts the service once installation is committed.
			this.service = new ServInstaller();
			this.service.ServiceName = "AFMService";
			this.service.DisplayName = "ACT! Link for MYOB Enterprise Server";
			this.service.Description = "Provides ACT! Link for MYOB Clients with server-side functionality to access MYOB";
			this.service.StartType = ServiceStartMode.Automatic;

			this.Installers.Add(process);
			this.Installers.Add(service);
		}

		public override void Install(IDictionary stateSaver)
		{
			string afmServiceName = "AFMService";
			string afmServiceDisplayName = "ACT! Link for MYOB Enterprise Server";

			// Check to see if alternate service name has been passed across from the setup executable
			if ((this.Context.Parameters != null) && (this.Context.Parameters.ContainsKey("afmservicename")) && (!String.IsNullOrEmpty(this.Context.Parameters["afmservicename"])))
			{
				afmServiceName = this.Context.Parameters["afmservicename"];
				// For example, a parameter value of "AFM2" gives the display name "ACT! Link for
				// MYOB Enterprise Server (AFM2)", so several instances can be told apart.
				afmServiceDisplayName = String.Format("{0} ({1})", afmServiceDisplayName, afmServiceName);
			}

			// Enable service interaction through the registry, as the installer classes do not offer this
			RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(String.Format(@"SYSTEM\CurrentControlSet\Services\{0}", afmServiceName), true);
			if (serviceKey != null)
			{
				// Enable interactivity
				if (serviceKey.GetValue("Type") != null)
				{
					// The OR keeps the type bits already stored and adds the 0x100 interactive
					// flag.
					serviceKey.SetValue("Type", (int)serviceKey.GetValue("Type") | 0x100);
				}
				serviceKey.Close();
			}

			// Create source for logging
			if ((!String.IsNullOrEmpty(afmServiceName)) && (!EventLog.SourceExists(afmServiceName)))
			{
				EventLog.CreateEventSource(afmServiceName, "Application");
			}

			// Uninstall reads this value back, so the right service is removed even when no
			// parameter is passed at uninstall time.
			stateSaver["ActualServiceName"] = afmServiceName;
			// These must be set before base.Install, which registers the service under these
			// names.
			this.service.ServiceName = afmServiceName;
			this.service.DisplayName = afmServiceDisplayName;
			base.Install(stateSaver);
		}

		public override void Uninstall(IDictionary savedState)
		{
			// Try retrieve from saved state
			if ((savedState != null) && (savedState.Contains("ActualServiceName")) && (savedState["ActualServiceName"] is string) && (!String.IsNullOrEmpty((string)savedState["ActualServiceName"])))
			{
				// The name is taken from the saved state first, then from the parameter, then from
				// the default.
				this.service.ServiceName = (string)savedState["ActualServiceName"];
			}
			else
			{
				// Check to see if alternate service name has been passed across from the setup executable
				if ((this.Context.Parameters != null) && (this.Context.Parameters.ContainsKey("afmservicename")) && (!String.IsNullOrEmpty(this.Context.Parameters["afmservicename"])))
				{
					this.service.ServiceName = this.Context.Parameters["afmservicename"];
				}
				else
				{
					this.service.ServiceName = "AFMService";
				}
			}

			base.Uninstall(savedState);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
