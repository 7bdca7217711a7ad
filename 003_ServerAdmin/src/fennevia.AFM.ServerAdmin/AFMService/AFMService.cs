using System;
using System.ServiceModel;
using fennevia.AFM.Shared;

namespace fennevia.AFM.ServerAdmin.AFMService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AFMService.IAFMService")]
    public interface IAFMService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ActivateTrialFromConfig", ReplyAction="http://tempuri.org/IAFMService/ActivateTrialFromConfigResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ActivateTrialFromConfigAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ActivateTrialFromConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetCurrentRegistrations", ReplyAction="http://tempuri.org/IAFMService/GetCurrentRegistrationsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetCurrentRegistrationsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<AFMRegistration> GetCurrentRegistrations();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AddRegistration", ReplyAction="http://tempuri.org/IAFMService/AddRegistrationResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/AddRegistrationAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void AddRegistration(AFMRegistration registration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RenewRegistration", ReplyAction="http://tempuri.org/IAFMService/RenewRegistrationResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/RenewRegistrationAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RenewRegistration(AFMRegistration existingRegistration, AFMRegistration registration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSales", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSalesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheSalesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheSale> GetMyobCacheSales(int cardRecordID, bool includeJobDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSaleLines", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSaleLinesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheSaleLinesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCachePurchases", ReplyAction="http://tempuri.org/IAFMService/GetMyobCachePurchasesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCachePurchasesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCachePurchase> GetMyobCachePurchases(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCachePurchaseLines", ReplyAction="http://tempuri.org/IAFMService/GetMyobCachePurchaseLinesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCachePurchaseLinesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheActiveEmployees", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheActiveEmployeesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheActiveEmployeesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheEmployee> GetMyobCacheActiveEmployees();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheItems", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheItemsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheItemsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheItem> GetMyobCacheItems(out int totalCount, out int allItemsCount, bool activeOnly, int startingIndex, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobTaxCodes", ReplyAction="http://tempuri.org/IAFMService/GetMyobTaxCodesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobTaxCodesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheTaxCode> GetMyobTaxCodes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCostCentres", ReplyAction="http://tempuri.org/IAFMService/GetMyobCostCentresResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCostCentresAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheCostCentre> GetMyobCostCentres();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobAccounts", ReplyAction="http://tempuri.org/IAFMService/GetMyobAccountsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobAccountsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheAccount> GetMyobAccounts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobActivities", ReplyAction="http://tempuri.org/IAFMService/GetMyobActivitiesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobActivitiesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheActivity> GetMyobActivities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobLocations", ReplyAction="http://tempuri.org/IAFMService/GetMyobLocationsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobLocationsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheLocation> GetMyobLocations();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobPaymentMethods", ReplyAction="http://tempuri.org/IAFMService/GetMyobPaymentMethodsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobPaymentMethodsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCachePaymentMethod> GetMyobPaymentMethods();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobShippingMethods", ReplyAction="http://tempuri.org/IAFMService/GetMyobShippingMethodsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobShippingMethodsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheShippingMethod> GetMyobShippingMethods();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobReferralSources", ReplyAction="http://tempuri.org/IAFMService/GetMyobReferralSourcesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobReferralSourcesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheReferralSource> GetMyobReferralSources();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobJobs", ReplyAction="http://tempuri.org/IAFMService/GetMyobJobsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobJobsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheJob> GetMyobJobs();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobSale", ReplyAction="http://tempuri.org/IAFMService/GetMyobSaleResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobSaleAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        MyobSale GetMyobSale(int saleID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobInvoiceChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobInvoiceChartResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobInvoiceChartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMChart GetMyobInvoiceChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobItemSalesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobItemSalesChartResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobItemSalesChartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMChart GetMyobItemSalesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobPurchasesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobPurchasesChartResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobPurchasesChartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMChart GetMyobPurchasesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobItemPurchasesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobItemPurchasesChartResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobItemPurchasesChartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMChart GetMyobItemPurchasesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAddUpdateBatchDetails", ReplyAction="http://tempuri.org/IAFMService/GetAddUpdateBatchDetailsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetAddUpdateBatchDetailsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AddUpdateBatchDetails GetAddUpdateBatchDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/SetAddUpdateBatchDetails", ReplyAction="http://tempuri.org/IAFMService/SetAddUpdateBatchDetailsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/SetAddUpdateBatchDetailsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void SetAddUpdateBatchDetails(AddUpdateBatchDetails newDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AddUpdateCard", ReplyAction="http://tempuri.org/IAFMService/AddUpdateCardResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/AddUpdateCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AddUpdateResult AddUpdateCard(MyobCard card, bool refreshCache);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/InsertSale", ReplyAction="http://tempuri.org/IAFMService/InsertSaleResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/InsertSaleAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        int InsertSale(MyobSale sale);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindInvoiceNumber", ReplyAction="http://tempuri.org/IAFMService/FindInvoiceNumberResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/FindInvoiceNumberAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<int> FindInvoiceNumber(out string selectedInvoiceNumber, string invoiceNumber, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindItemDescription", ReplyAction="http://tempuri.org/IAFMService/FindItemDescriptionResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/FindItemDescriptionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<int> FindItemDescription(string itemDescription, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindCardsOutstanding", ReplyAction="http://tempuri.org/IAFMService/FindCardsOutstandingResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/FindCardsOutstandingAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<int> FindCardsOutstanding(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindCardsTotalPaid", ReplyAction="http://tempuri.org/IAFMService/FindCardsTotalPaidResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/FindCardsTotalPaidAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<int> FindCardsTotalPaid(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/Ping", ReplyAction="http://tempuri.org/IAFMService/PingResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/PingAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool Ping();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ReloadConfiguration", ReplyAction="http://tempuri.org/IAFMService/ReloadConfigurationResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ReloadConfigurationAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ReloadConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestConnection", ReplyAction="http://tempuri.org/IAFMService/TestConnectionResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/TestConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool TestConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestCustomConnection", ReplyAction="http://tempuri.org/IAFMService/TestCustomConnectionResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/TestCustomConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool TestCustomConnection(string driver, string datafilePath, string executablePath, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestActConnection", ReplyAction="http://tempuri.org/IAFMService/TestActConnectionResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/TestActConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void TestActConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestCustomActConnection", ReplyAction="http://tempuri.org/IAFMService/TestCustomActConnectionResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/TestCustomActConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void TestCustomActConnection(string padFilename, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/IsLoginRequired", ReplyAction="http://tempuri.org/IAFMService/IsLoginRequiredResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/IsLoginRequiredAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool IsLoginRequired();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/Login", ReplyAction="http://tempuri.org/IAFMService/LoginResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/LoginAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMUser Login(out string message, out int resultCode, string password, string actUsername);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshEntireCache", ReplyAction="http://tempuri.org/IAFMService/RefreshEntireCacheResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/RefreshEntireCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshEntireCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshCardsCache", ReplyAction="http://tempuri.org/IAFMService/RefreshCardsCacheResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/RefreshCardsCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshCardsCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshItemsCache", ReplyAction="http://tempuri.org/IAFMService/RefreshItemsCacheResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/RefreshItemsCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshItemsCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ValidateActFields", ReplyAction="http://tempuri.org/IAFMService/ValidateActFieldsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ValidateActFieldsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ValidateActFields(string padFilename, string username, string password, string mappingXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceProcessorStart", ReplyAction="http://tempuri.org/IAFMService/ForceProcessorStartResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ForceProcessorStartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceProcessorStart();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceAutoImport", ReplyAction="http://tempuri.org/IAFMService/ForceAutoImportResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ForceAutoImportAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceAutoImport();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceAutoLink", ReplyAction="http://tempuri.org/IAFMService/ForceAutoLinkResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/ForceAutoLinkAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceAutoLink();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetUserLogons", ReplyAction="http://tempuri.org/IAFMService/GetUserLogonsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetUserLogonsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<string> GetUserLogons(string padFilename, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetProcessorStatus", ReplyAction="http://tempuri.org/IAFMService/GetProcessorStatusResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetProcessorStatusAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        AFMProcessorStatus GetProcessorStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllFields", ReplyAction="http://tempuri.org/IAFMService/GetAllFieldsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetAllFieldsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<ActFieldInfo> GetAllFields(string padFilename, string username, string password, bool includeReadOnlyFields);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMappingDictionaryXML", ReplyAction="http://tempuri.org/IAFMService/GetMappingDictionaryXMLResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMappingDictionaryXMLAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        string GetMappingDictionaryXML();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/UpdateMappingDictionary", ReplyAction="http://tempuri.org/IAFMService/UpdateMappingDictionaryResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/UpdateMappingDictionaryAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void UpdateMappingDictionary(string mappingDictionaryXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AreCategoriesInUse", ReplyAction="http://tempuri.org/IAFMService/AreCategoriesInUseResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/AreCategoriesInUseAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool AreCategoriesInUse();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobDatafileDetails", ReplyAction="http://tempuri.org/IAFMService/GetMyobDatafileDetailsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobDatafileDetailsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCardUsingRecordID", ReplyAction="http://tempuri.org/IAFMService/GetMyobCardUsingRecordIDResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCardUsingRecordIDAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheCustomerCard", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheCustomerCardResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheCustomerCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSupplierCard", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSupplierCardResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheSupplierCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllMyobCacheCustomerCards", ReplyAction="http://tempuri.org/IAFMService/GetAllMyobCacheCustomerCardsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetAllMyobCacheCustomerCardsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheCardLite> GetAllMyobCacheCustomerCards();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllMyobCacheSupplierCards", ReplyAction="http://tempuri.org/IAFMService/GetAllMyobCacheSupplierCardsResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetAllMyobCacheSupplierCardsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheCardLite> GetAllMyobCacheSupplierCards();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheCardAddresses", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheCardAddressesResponse"), System.ServiceModel.FaultContractAttribute(typeof(AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheCardAddressesAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.Generic.List<MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AFMServiceClient : System.ServiceModel.ClientBase<IAFMService>, IAFMService {
        
        public AFMServiceClient() {
        }
        
        public AFMServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AFMServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AFMServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AFMServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void ActivateTrialFromConfig() {
            base.Channel.ActivateTrialFromConfig();
        }
        
        public System.Collections.Generic.List<AFMRegistration> GetCurrentRegistrations() {
            return base.Channel.GetCurrentRegistrations();
        }
        
        public void AddRegistration(AFMRegistration registration) {
            base.Channel.AddRegistration(registration);
        }
        
        public void RenewRegistration(AFMRegistration existingRegistration, AFMRegistration registration) {
            base.Channel.RenewRegistration(existingRegistration, registration);
        }
        
        public System.Collections.Generic.List<MyobCacheSale> GetMyobCacheSales(int cardRecordID, bool includeJobDetails) {
            return base.Channel.GetMyobCacheSales(cardRecordID, includeJobDetails);
        }
        
        public System.Collections.Generic.List<MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID) {
            return base.Channel.GetMyobCacheSaleLines(saleID);
        }
        
        public System.Collections.Generic.List<MyobCachePurchase> GetMyobCachePurchases(int cardRecordID) {
            return base.Channel.GetMyobCachePurchases(cardRecordID);
        }
        
        public System.Collections.Generic.List<MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID) {
            return base.Channel.GetMyobCachePurchaseLines(purchaseID);
        }
        
        public System.Collections.Generic.List<MyobCacheEmployee> GetMyobCacheActiveEmployees() {
            return base.Channel.GetMyobCacheActiveEmployees();
        }
        
        public System.Collections.Generic.List<MyobCacheItem> GetMyobCacheItems(out int totalCount, out int allItemsCount, bool activeOnly, int startingIndex, int count) {
            return base.Channel.GetMyobCacheItems(out totalCount, out allItemsCount, activeOnly, startingIndex, count);
        }
        
        public System.Collections.Generic.List<MyobCacheTaxCode> GetMyobTaxCodes() {
            return base.Channel.GetMyobTaxCodes();
        }
        
        public System.Collections.Generic.List<MyobCacheCostCentre> GetMyobCostCentres() {
            return base.Channel.GetMyobCostCentres();
        }
        
        public System.Collections.Generic.List<MyobCacheAccount> GetMyobAccounts() {
            return base.Channel.GetMyobAccounts();
        }
        
        public System.Collections.Generic.List<MyobCacheActivity> GetMyobActivities() {
            return base.Channel.GetMyobActivities();
        }
        
        public System.Collections.Generic.List<MyobCacheLocation> GetMyobLocations() {
            return base.Channel.GetMyobLocations();
        }
        
        public System.Collections.Generic.List<MyobCachePaymentMethod> GetMyobPaymentMethods() {
            return base.Channel.GetMyobPaymentMethods();
        }
        
        public System.Collections.Generic.List<MyobCacheShippingMethod> GetMyobShippingMethods() {
            return base.Channel.GetMyobShippingMethods();
        }
        
        public System.Collections.Generic.List<MyobCacheReferralSource> GetMyobReferralSources() {
            return base.Channel.GetMyobReferralSources();
        }
        
        public System.Collections.Generic.List<MyobCacheJob> GetMyobJobs() {
            return base.Channel.GetMyobJobs();
        }
        
        public MyobSale GetMyobSale(int saleID) {
            return base.Channel.GetMyobSale(saleID);
        }
        
        public AFMChart GetMyobInvoiceChart(int cardRecordID) {
            return base.Channel.GetMyobInvoiceChart(cardRecordID);
        }
        
        public AFMChart GetMyobItemSalesChart(int cardRecordID) {
            return base.Channel.GetMyobItemSalesChart(cardRecordID);
        }
        
        public AFMChart GetMyobPurchasesChart(int cardRecordID) {
            return base.Channel.GetMyobPurchasesChart(cardRecordID);
        }
        
        public AFMChart GetMyobItemPurchasesChart(int cardRecordID) {
            return base.Channel.GetMyobItemPurchasesChart(cardRecordID);
        }
        
        public AddUpdateBatchDetails GetAddUpdateBatchDetails() {
            return base.Channel.GetAddUpdateBatchDetails();
        }
        
        public void SetAddUpdateBatchDetails(AddUpdateBatchDetails newDetails) {
            base.Channel.SetAddUpdateBatchDetails(newDetails);
        }
        
        public AddUpdateResult AddUpdateCard(MyobCard card, bool refreshCache) {
            return base.Channel.AddUpdateCard(card, refreshCache);
        }
        
        public int InsertSale(MyobSale sale) {
            return base.Channel.InsertSale(sale);
        }
        
        public System.Collections.Generic.List<int> FindInvoiceNumber(out string selectedInvoiceNumber, string invoiceNumber, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindInvoiceNumber(out selectedInvoiceNumber, invoiceNumber, fromDate, toDate);
        }
        
        public System.Collections.Generic.List<int> FindItemDescription(string itemDescription, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindItemDescription(itemDescription, fromDate, toDate);
        }
        
        public System.Collections.Generic.List<int> FindCardsOutstanding(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindCardsOutstanding(value, fromDate, toDate);
        }
        
        public System.Collections.Generic.List<int> FindCardsTotalPaid(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindCardsTotalPaid(value, fromDate, toDate);
        }
        
        public bool Ping() {
            return base.Channel.Ping();
        }
        
        public void ReloadConfiguration() {
            base.Channel.ReloadConfiguration();
        }
        
        public bool TestConnection() {
            return base.Channel.TestConnection();
        }
        
        public bool TestCustomConnection(string driver, string datafilePath, string executablePath, string username, string password) {
            return base.Channel.TestCustomConnection(driver, datafilePath, executablePath, username, password);
        }
        
        public void TestActConnection() {
            base.Channel.TestActConnection();
        }
        
        public void TestCustomActConnection(string padFilename, string username, string password) {
            base.Channel.TestCustomActConnection(padFilename, username, password);
        }
        
        public bool IsLoginRequired() {
            return base.Channel.IsLoginRequired();
        }
        
        public AFMUser Login(out string message, out int resultCode, string password, string actUsername) {
            return base.Channel.Login(out message, out resultCode, password, actUsername);
        }
        
        public void RefreshEntireCache() {
            base.Channel.RefreshEntireCache();
        }
        
        public void RefreshCardsCache() {
            base.Channel.RefreshCardsCache();
        }
        
        public void RefreshItemsCache() {
            base.Channel.RefreshItemsCache();
        }
        
        public void ValidateActFields(string padFilename, string username, string password, string mappingXML) {
            base.Channel.ValidateActFields(padFilename, username, password, mappingXML);
        }
        
        public void ForceProcessorStart() {
            base.Channel.ForceProcessorStart();
        }
        
        public void ForceAutoImport() {
            base.Channel.ForceAutoImport();
        }
        
        public void ForceAutoLink() {
            base.Channel.ForceAutoLink();
        }
        
        public System.Collections.Generic.List<string> GetUserLogons(string padFilename, string username, string password) {
            return base.Channel.GetUserLogons(padFilename, username, password);
        }
        
        public AFMProcessorStatus GetProcessorStatus() {
            return base.Channel.GetProcessorStatus();
        }
        
        public System.Collections.Generic.List<ActFieldInfo> GetAllFields(string padFilename, string username, string password, bool includeReadOnlyFields) {
            return base.Channel.GetAllFields(padFilename, username, password, includeReadOnlyFields);
        }
        
        public string GetMappingDictionaryXML() {
            return base.Channel.GetMappingDictionaryXML();
        }
        
        public void UpdateMappingDictionary(string mappingDictionaryXML) {
            base.Channel.UpdateMappingDictionary(mappingDictionaryXML);
        }
        
        public bool AreCategoriesInUse() {
            return base.Channel.AreCategoriesInUse();
        }
        
        public MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password) {
            return base.Channel.GetMyobDatafileDetails(datafilePath, executablePath, username, password);
        }
        
        public MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID) {
            return base.Channel.GetMyobCardUsingRecordID(cardRecordID, cardTypeID);
        }
        
        public MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username) {
            return base.Channel.GetMyobCacheCustomerCard(cardRecordID, username);
        }
        
        public MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username) {
            return base.Channel.GetMyobCacheSupplierCard(cardRecordID, username);
        }
        
        public System.Collections.Generic.List<MyobCacheCardLite> GetAllMyobCacheCustomerCards() {
            return base.Channel.GetAllMyobCacheCustomerCards();
        }
        
        public System.Collections.Generic.List<MyobCacheCardLite> GetAllMyobCacheSupplierCards() {
            return base.Channel.GetAllMyobCacheSupplierCards();
        }
        
        public System.Collections.Generic.List<MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID) {
            return base.Channel.GetMyobCacheCardAddresses(cardRecordID);
        }
    }
}
