// STAND-IN. This is not the AFM licence (registration) server: that server is outside this project and cannot be had here.
// It serves the licence server's contract (IAFMRegistrationService, 003_ServerAdmin/src/fennevia.AFM.ServerAdmin/AFMRegistrationService) over
// WSHttpBinding(SecurityMode.None) and ALWAYS REFUSES: every operation answers with a FaultException<AFMFault> that gives
// the reason. It issues no registration, trial or unlock code.
//   mono LicenceServer.exe [address]      (default http://localhost:65210/AFMRegistrationService)
using System;
using System.ServiceModel;
using System.Threading;
using fennevia.AFM.Shared;
using fennevia.AFM.ServerAdmin.AFMRegistrationService;

namespace fennevia.AFM.LicenceServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RefusingRegistrationService : IAFMRegistrationService
    {
        public AFMRegistration ActivateTrial(AFMRegistrationInfo registrationInfo)
        {
            throw Refuse("activate a trial");
        }

        public AFMRegistration RegisterNewSerial(AFMRegistrationInfo registrationInfo)
        {
            throw Refuse("register the serial number " + registrationInfo.SerialNumber);
        }

        public AFMRegistration RenewExistingCode(AFMRegistration existingRegistration, AFMRegistrationInfo registrationInfo)
        {
            throw Refuse("renew the unlock code " + existingRegistration.UnlockCode);
        }

        public void ResetCode(AFMRegistration registration)
        {
            throw Refuse("reset the unlock code " + registration.UnlockCode);
        }

        private static FaultException<AFMFault> Refuse(string request)
        {
            string reason = String.Format("The licence server refused to {0}: this is the stand-in licence server, which issues no licences.", request);
            return new FaultException<AFMFault>(new AFMFault(reason, true), reason);
        }
    }

    public static class Program
    {
        public const string DefaultAddress = "http://localhost:65210/AFMRegistrationService";

        /// <summary>
        /// Opens the refusing licence server on the given address
        /// </summary>
        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(new RefusingRegistrationService());
            host.AddServiceEndpoint(typeof(IAFMRegistrationService), new WSHttpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string address = (args.Length > 0) ? args[0] : DefaultAddress;
            Open(address);
            Console.WriteLine("Stand-in licence server (refuses every request) listening on {0}", address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
