namespace fennevia.AFM.Client.AFMService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AFMService.IAFMService")]
    public interface IAFMService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/Ping", ReplyAction="http://tempuri.org/IAFMService/PingResponse")]
        bool Ping();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ReloadConfiguration", ReplyAction="http://tempuri.org/IAFMService/ReloadConfigurationResponse")]
        void ReloadConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestConnection", ReplyAction="http://tempuri.org/IAFMService/TestConnectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/TestConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool TestConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestCustomConnection", ReplyAction="http://tempuri.org/IAFMService/TestCustomConnectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/TestCustomConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        bool TestCustomConnection(string driver, string datafilePath, string executablePath, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestActConnection", ReplyAction="http://tempuri.org/IAFMService/TestActConnectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/TestActConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void TestActConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/TestCustomActConnection", ReplyAction="http://tempuri.org/IAFMService/TestCustomActConnectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/TestCustomActConnectionAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void TestCustomActConnection(string padFilename, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/IsLoginRequired", ReplyAction="http://tempuri.org/IAFMService/IsLoginRequiredResponse")]
        bool IsLoginRequired();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/Login", ReplyAction="http://tempuri.org/IAFMService/LoginResponse")]
        fennevia.AFM.Shared.AFMUser Login(out string message, out int resultCode, string password, string actUsername);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshEntireCache", ReplyAction="http://tempuri.org/IAFMService/RefreshEntireCacheResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/RefreshEntireCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshEntireCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshCardsCache", ReplyAction="http://tempuri.org/IAFMService/RefreshCardsCacheResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/RefreshCardsCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshCardsCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RefreshItemsCache", ReplyAction="http://tempuri.org/IAFMService/RefreshItemsCacheResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/RefreshItemsCacheAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void RefreshItemsCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ValidateActFields", ReplyAction="http://tempuri.org/IAFMService/ValidateActFieldsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/ValidateActFieldsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ValidateActFields(string padFilename, string username, string password, string mappingXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceProcessorStart", ReplyAction="http://tempuri.org/IAFMService/ForceProcessorStartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/ForceProcessorStartAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceProcessorStart();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceAutoImport", ReplyAction="http://tempuri.org/IAFMService/ForceAutoImportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/ForceAutoImportAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceAutoImport();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ForceAutoLink", ReplyAction="http://tempuri.org/IAFMService/ForceAutoLinkResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/ForceAutoLinkAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        void ForceAutoLink();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetUserLogons", ReplyAction="http://tempuri.org/IAFMService/GetUserLogonsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/GetUserLogonsAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        System.Collections.ObjectModel.ObservableCollection<string> GetUserLogons(string padFilename, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetProcessorStatus", ReplyAction="http://tempuri.org/IAFMService/GetProcessorStatusResponse")]
        fennevia.AFM.Shared.AFMProcessorStatus GetProcessorStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllFields", ReplyAction="http://tempuri.org/IAFMService/GetAllFieldsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.ActFieldInfo> GetAllFields(string padFilename, string username, string password, bool includeReadOnlyFields);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMappingDictionaryXML", ReplyAction="http://tempuri.org/IAFMService/GetMappingDictionaryXMLResponse")]
        string GetMappingDictionaryXML();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/UpdateMappingDictionary", ReplyAction="http://tempuri.org/IAFMService/UpdateMappingDictionaryResponse")]
        void UpdateMappingDictionary(string mappingDictionaryXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AreCategoriesInUse", ReplyAction="http://tempuri.org/IAFMService/AreCategoriesInUseResponse")]
        bool AreCategoriesInUse();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobDatafileDetails", ReplyAction="http://tempuri.org/IAFMService/GetMyobDatafileDetailsResponse")]
        fennevia.AFM.Shared.MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCardUsingRecordID", ReplyAction="http://tempuri.org/IAFMService/GetMyobCardUsingRecordIDResponse")]
        fennevia.AFM.Shared.MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheCustomerCard", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheCustomerCardResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheCustomerCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        fennevia.AFM.Shared.MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSupplierCard", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSupplierCardResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/GetMyobCacheSupplierCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        fennevia.AFM.Shared.MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllMyobCacheCustomerCards", ReplyAction="http://tempuri.org/IAFMService/GetAllMyobCacheCustomerCardsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardLite> GetAllMyobCacheCustomerCards();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAllMyobCacheSupplierCards", ReplyAction="http://tempuri.org/IAFMService/GetAllMyobCacheSupplierCardsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardLite> GetAllMyobCacheSupplierCards();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheCardAddresses", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheCardAddressesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSales", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSalesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheSale> GetMyobCacheSales(int cardRecordID, bool includeJobDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheSaleLines", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheSaleLinesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCachePurchases", ReplyAction="http://tempuri.org/IAFMService/GetMyobCachePurchasesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePurchase> GetMyobCachePurchases(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCachePurchaseLines", ReplyAction="http://tempuri.org/IAFMService/GetMyobCachePurchaseLinesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheActiveEmployees", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheActiveEmployeesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheEmployee> GetMyobCacheActiveEmployees();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCacheItems", ReplyAction="http://tempuri.org/IAFMService/GetMyobCacheItemsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheItem> GetMyobCacheItems(out int totalCount, out int allItemsCount, bool activeOnly, string searchText, int startingIndex, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobTaxCodes", ReplyAction="http://tempuri.org/IAFMService/GetMyobTaxCodesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheTaxCode> GetMyobTaxCodes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCostCentres", ReplyAction="http://tempuri.org/IAFMService/GetMyobCostCentresResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCostCentre> GetMyobCostCentres();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobAccounts", ReplyAction="http://tempuri.org/IAFMService/GetMyobAccountsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheAccount> GetMyobAccounts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobActivities", ReplyAction="http://tempuri.org/IAFMService/GetMyobActivitiesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheActivity> GetMyobActivities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobLocations", ReplyAction="http://tempuri.org/IAFMService/GetMyobLocationsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheLocation> GetMyobLocations();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobCustomLists", ReplyAction="http://tempuri.org/IAFMService/GetMyobCustomListsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCustomList> GetMyobCustomLists();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobPaymentMethods", ReplyAction="http://tempuri.org/IAFMService/GetMyobPaymentMethodsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePaymentMethod> GetMyobPaymentMethods();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobShippingMethods", ReplyAction="http://tempuri.org/IAFMService/GetMyobShippingMethodsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheShippingMethod> GetMyobShippingMethods();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobReferralSources", ReplyAction="http://tempuri.org/IAFMService/GetMyobReferralSourcesResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheReferralSource> GetMyobReferralSources();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobJobs", ReplyAction="http://tempuri.org/IAFMService/GetMyobJobsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheJob> GetMyobJobs();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobSale", ReplyAction="http://tempuri.org/IAFMService/GetMyobSaleResponse")]
        fennevia.AFM.Shared.MyobSale GetMyobSale(int saleID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobInvoiceChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobInvoiceChartResponse")]
        fennevia.AFM.Shared.AFMChart GetMyobInvoiceChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobItemSalesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobItemSalesChartResponse")]
        fennevia.AFM.Shared.AFMChart GetMyobItemSalesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobPurchasesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobPurchasesChartResponse")]
        fennevia.AFM.Shared.AFMChart GetMyobPurchasesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetMyobItemPurchasesChart", ReplyAction="http://tempuri.org/IAFMService/GetMyobItemPurchasesChartResponse")]
        fennevia.AFM.Shared.AFMChart GetMyobItemPurchasesChart(int cardRecordID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetAddUpdateBatchDetails", ReplyAction="http://tempuri.org/IAFMService/GetAddUpdateBatchDetailsResponse")]
        fennevia.AFM.Shared.AddUpdateBatchDetails GetAddUpdateBatchDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/SetAddUpdateBatchDetails", ReplyAction="http://tempuri.org/IAFMService/SetAddUpdateBatchDetailsResponse")]
        void SetAddUpdateBatchDetails(fennevia.AFM.Shared.AddUpdateBatchDetails newDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/LoadExistingCard", ReplyAction="http://tempuri.org/IAFMService/LoadExistingCardResponse")]
        fennevia.AFM.Shared.MyobCard LoadExistingCard(fennevia.AFM.Shared.MyobCard myobCard);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AddUpdateCard", ReplyAction="http://tempuri.org/IAFMService/AddUpdateCardResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/AddUpdateCardAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        fennevia.AFM.Shared.AddUpdateResult AddUpdateCard(fennevia.AFM.Shared.MyobCard card, bool refreshCache);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/InsertSale", ReplyAction="http://tempuri.org/IAFMService/InsertSaleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(fennevia.AFM.Shared.AFMFault), Action="http://tempuri.org/IAFMService/InsertSaleAFMFaultFault", Name="AFMFault", Namespace="http://schemas.datacontract.org/2004/07/fennevia.AFM.Shared")]
        int InsertSale(fennevia.AFM.Shared.MyobSale sale);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindInvoiceNumber", ReplyAction="http://tempuri.org/IAFMService/FindInvoiceNumberResponse")]
        System.Collections.ObjectModel.ObservableCollection<int> FindInvoiceNumber(out string selectedInvoiceNumber, string invoiceNumber, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindItemDescription", ReplyAction="http://tempuri.org/IAFMService/FindItemDescriptionResponse")]
        System.Collections.ObjectModel.ObservableCollection<int> FindItemDescription(string itemDescription, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindCardsOutstanding", ReplyAction="http://tempuri.org/IAFMService/FindCardsOutstandingResponse")]
        System.Collections.ObjectModel.ObservableCollection<int> FindCardsOutstanding(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/FindCardsTotalPaid", ReplyAction="http://tempuri.org/IAFMService/FindCardsTotalPaidResponse")]
        System.Collections.ObjectModel.ObservableCollection<int> FindCardsTotalPaid(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/ActivateTrialFromConfig", ReplyAction="http://tempuri.org/IAFMService/ActivateTrialFromConfigResponse")]
        void ActivateTrialFromConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/GetCurrentRegistrations", ReplyAction="http://tempuri.org/IAFMService/GetCurrentRegistrationsResponse")]
        System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.AFMRegistration> GetCurrentRegistrations();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/AddRegistration", ReplyAction="http://tempuri.org/IAFMService/AddRegistrationResponse")]
        void AddRegistration(fennevia.AFM.Shared.AFMRegistration registration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAFMService/RenewRegistration", ReplyAction="http://tempuri.org/IAFMService/RenewRegistrationResponse")]
        void RenewRegistration(fennevia.AFM.Shared.AFMRegistration existingRegistration, fennevia.AFM.Shared.AFMRegistration registration);
    }
}

namespace fennevia.AFM.Client.Charting {
    public interface IChartItem : System.ComponentModel.INotifyPropertyChanged {
        ChartView ParentChartView { get; set; }
        object Key { get; set; }
        double Value { get; set; }
        string ValueText { get; set; }
        bool IsSelected { get; set; }
        bool IsVisibleOnChart { get; set; }
        bool IsAggregate { get; set; }
        string IconSource { get; set; }
    }

    public interface IChartPoint : IChartItem {
        bool IsLastPoint { get; }
        void Invalidate();
    }

    public interface IChartView : System.ComponentModel.INotifyPropertyChanged {
        System.Collections.ObjectModel.ObservableCollection<IChartPoint> ChartPoints { get; }
        System.Collections.ObjectModel.ObservableCollection<IChartItem> ChartItems { get; set; }
        double MaxValue { get; }
        double TotalValue { get; }
        IChartPoint LastChartPoint { get; }
        void InvalidateAllPoints();
    }

    public enum ValueDifference : int {
        GreaterThan = 0,
        Equal = 1,
        LessThan = 2,
    }
}
