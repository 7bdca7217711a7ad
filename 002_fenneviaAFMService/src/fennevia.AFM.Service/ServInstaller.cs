/*
 * Service installer that starts the service as soon as installation is committed. The name it
 * starts is the "afmservicename" installer parameter when one is given, otherwise "AFMService".
 * This matches the name that ProjectInstaller registered.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;

namespace fennevia.AFM.Service
{
	class ServInstaller : ServiceInstaller
	{
		protected override void OnBeforeInstall(IDictionary stateSaver)
		{
			// Call the real "OnBeforeInstall"
			base.OnBeforeInstall(stateSaver);
		}

		protected override void OnCommitted(IDictionary savedState)
		{
			// Call the real "OnCommitted"
			base.OnCommitted(savedState);

			// Now start the service afterwards
			string serviceName = "AFMService";
			if ((this.Context.Parameters != null) && (this.Context.Parameters.ContainsKey("afmservicename")) && (!String.IsNullOrEmpty(this.Context.Parameters["afmservicename"])))
			{
				serviceName = this.Context.Parameters["afmservicename"];
			}
			// Start is only called after base.OnCommitted has run, so the service is already
			// registered by then.
			ServiceController ctl = new ServiceController(serviceName);
			ctl.Start();
		}
	}
}
