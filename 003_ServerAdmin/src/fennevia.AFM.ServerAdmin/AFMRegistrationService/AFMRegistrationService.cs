using System;
using System.ServiceModel;
using fennevia.AFM.Shared;

namespace fennevia.AFM.ServerAdmin.AFMRegistrationService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AFMRegistrationService.IAFMRegistrationService")]
    public interface IAFMRegistrationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMRegistrationService/ActivateTrial", ReplyAction="http://tempuri.org/IAFMRegistrationService/ActivateTrialResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMRegistrationService/ActivateTrialAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMRegistration ActivateTrial(AFMRegistrationInfo registrationInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMRegistrationService/RegisterNewSerial", ReplyAction="http://tempuri.org/IAFMRegistrationService/RegisterNewSerialResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMRegistrationService/RegisterNewSerialAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMRegistration RegisterNewSerial(AFMRegistrationInfo registrationInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMRegistrationService/RenewExistingCode", ReplyAction="http://tempuri.org/IAFMRegistrationService/RenewExistingCodeResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMRegistrationService/RenewExistingCodeAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMRegistration RenewExistingCode(AFMRegistration existingRegistration, AFMRegistrationInfo registrationInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMRegistrationService/ResetCode", ReplyAction="http://tempuri.org/IAFMRegistrationService/ResetCodeResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMRegistrationService/ResetCodeAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ResetCode(AFMRegistration registration);
    }
}
