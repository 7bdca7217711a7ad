/*
 * Wraps a WCF channel to the licence server: each of the four licence operations forwards its
 * arguments unchanged to the channel and returns the server's reply. FromSettings builds the
 * client used elsewhere in the program. It uses an HTTP binding with security mode None and an
 * address read from app settings.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using fennevia.AFM.Shared;

namespace fennevia.AFM.ServerAdmin.AFMRegistrationService {
    /// <summary>
    /// WCF client of the licence (registration) server. Its address is the appSetting AFMRegistrationServiceAddress.
    /// </summary>
    public class AFMRegistrationServiceClient : System.ServiceModel.ClientBase<IAFMRegistrationService>, IAFMRegistrationService {
        
        public AFMRegistrationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// A client of the licence server named by the setting AFMRegistrationServiceAddress
        /// </summary>
        public static AFMRegistrationServiceClient FromSettings() {
            // The setting is read on every call, so a changed address applies to the next client
            // built.
            return new AFMRegistrationServiceClient(new WSHttpBinding(SecurityMode.None), new EndpointAddress(ConfigurationManager.AppSettings["AFMRegistrationServiceAddress"]));
        }
        
        /// <summary>
        /// The remaining members each pass straight through to the channel; any fault the server
        /// raises comes back to the caller as an exception.
        /// </summary>
        public AFMRegistration ActivateTrial(AFMRegistrationInfo registrationInfo) {
            return base.Channel.ActivateTrial(registrationInfo);
        }
        
        public AFMRegistration RegisterNewSerial(AFMRegistrationInfo registrationInfo) {
            return base.Channel.RegisterNewSerial(registrationInfo);
        }
        
        public AFMRegistration RenewExistingCode(AFMRegistration existingRegistration, AFMRegistrationInfo registrationInfo) {
            return base.Channel.RenewExistingCode(existingRegistration, registrationInfo);
        }
        
        public void ResetCode(AFMRegistration registration) {
            base.Channel.ResetCode(registration);
        }
    }
}
