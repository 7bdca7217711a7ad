/*
 * Gives the client a typed WCF proxy for the IAFMService contract. Each public method passes its
 * arguments unchanged to base.Channel, the channel that ClientBase opens, and returns whatever the
 * service replies, with no checks, caching or state of its own. The only setting that differs
 * between instances is where they connect, fixed by the constructor chosen: a named endpoint in
 * the application configuration, or an explicit binding and address. All calls on one instance
 * share one channel, so once a call faults that channel, later calls on the same instance fail
 * until a new client is created.
 */
namespace fennevia.AFM.Client.AFMService {
    using System;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarding methods, so
    /// stepping into a call does not stop inside this class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AFMServiceClient : System.ServiceModel.ClientBase<IAFMService>, IAFMService {
        
        /// <summary>
        /// With no arguments ClientBase looks in the application configuration for the client
        /// endpoint bound to IAFMService, and it fails if there is none or more than one; use the
        /// named overload in that case.
        /// </summary>
        public AFMServiceClient() {
        }
        
        /// <summary>
        /// Selects the configured endpoint element whose name matches endpointConfigurationName and
        /// takes both binding and address from it.
        /// </summary>
        public AFMServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Uses the same named endpoint, but the address configured for it is replaced by the URI
        /// string in remoteAddress. The binding still comes from configuration, so the client can
        /// point at another host.
        /// </summary>
        public AFMServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Same as the string overload, but the address is given as an EndpointAddress object,
        /// which can carry more than a URI.
        /// </summary>
        public AFMServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Builds the client entirely in code with no configuration lookup, so the binding given
        /// must match the one the service exposes.
        /// </summary>
        public AFMServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The bool is the service's reply. If the service cannot be reached, the call throws a
        /// communication or timeout exception instead of returning false.
        /// </summary>
        public bool Ping() {
            return base.Channel.Ping();
        }
        
        public void ReloadConfiguration() {
            base.Channel.ReloadConfiguration();
        }
        
        public bool TestConnection() {
            return base.Channel.TestConnection();
        }
        
        /// <summary>
        /// The user name and password travel to the service as plain string arguments. Any
        /// protection of them on the wire comes only from the binding in use.
        /// </summary>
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
        
        /// <summary>
        /// The two out parameters come first and are filled from the service's reply. If the call
        /// throws, the caller cannot read them. password and actUsername are both strings and come
        /// last, so swapping them still compiles.
        /// </summary>
        public fennevia.AFM.Shared.AFMUser Login(out string message, out int resultCode, string password, string actUsername) {
            return base.Channel.Login(out message, out resultCode, password, actUsername);
        }
        
        /// <summary>
        /// This and the two cache refresh calls below take no arguments; what each one refreshes is
        /// decided on the service side.
        /// </summary>
        public void RefreshEntireCache() {
            base.Channel.RefreshEntireCache();
        }
        
        public void RefreshCardsCache() {
            base.Channel.RefreshCardsCache();
        }
        
        public void RefreshItemsCache() {
            base.Channel.RefreshItemsCache();
        }
        
        /// <summary>
        /// mappingXML is forwarded as a raw string and is not parsed or validated on this side.
        /// </summary>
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
        
        /// <summary>
        /// The returned ObservableCollection is built afresh from each reply. A view bound to it
        /// will not see later changes on the service until this is called again.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> GetUserLogons(string padFilename, string username, string password) {
            return base.Channel.GetUserLogons(padFilename, username, password);
        }
        
        public fennevia.AFM.Shared.AFMProcessorStatus GetProcessorStatus() {
            return base.Channel.GetProcessorStatus();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.ActFieldInfo> GetAllFields(string padFilename, string username, string password, bool includeReadOnlyFields) {
            return base.Channel.GetAllFields(padFilename, username, password, includeReadOnlyFields);
        }
        
        /// <summary>
        /// Pairs with UpdateMappingDictionary below. The XML string read here can be edited and
        /// sent back, with nothing on this side checking it in between.
        /// </summary>
        public string GetMappingDictionaryXML() {
            return base.Channel.GetMappingDictionaryXML();
        }
        
        public void UpdateMappingDictionary(string mappingDictionaryXML) {
            base.Channel.UpdateMappingDictionary(mappingDictionaryXML);
        }
        
        public bool AreCategoriesInUse() {
            return base.Channel.AreCategoriesInUse();
        }
        
        /// <summary>
        /// Connection details are passed as separate strings for each call rather than taken from
        /// the endpoint configuration.
        /// </summary>
        public fennevia.AFM.Shared.MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password) {
            return base.Channel.GetMyobDatafileDetails(datafilePath, executablePath, username, password);
        }
        
        /// <summary>
        /// The record ID is an int, while cardTypeID is passed as a string exactly as the caller
        /// gives it.
        /// </summary>
        public fennevia.AFM.Shared.MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID) {
            return base.Channel.GetMyobCardUsingRecordID(cardRecordID, cardTypeID);
        }
        
        public fennevia.AFM.Shared.MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username) {
            return base.Channel.GetMyobCacheCustomerCard(cardRecordID, username);
        }
        
        public fennevia.AFM.Shared.MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username) {
            return base.Channel.GetMyobCacheSupplierCard(cardRecordID, username);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardLite> GetAllMyobCacheCustomerCards() {
            return base.Channel.GetAllMyobCacheCustomerCards();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardLite> GetAllMyobCacheSupplierCards() {
            return base.Channel.GetAllMyobCacheSupplierCards();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID) {
            return base.Channel.GetMyobCacheCardAddresses(cardRecordID);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheSale> GetMyobCacheSales(int cardRecordID, bool includeJobDetails) {
            return base.Channel.GetMyobCacheSales(cardRecordID, includeJobDetails);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID) {
            return base.Channel.GetMyobCacheSaleLines(saleID);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePurchase> GetMyobCachePurchases(int cardRecordID) {
            return base.Channel.GetMyobCachePurchases(cardRecordID);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID) {
            return base.Channel.GetMyobCachePurchaseLines(purchaseID);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheEmployee> GetMyobCacheActiveEmployees() {
            return base.Channel.GetMyobCacheActiveEmployees();
        }
        
        /// <summary>
        /// The filters and the paging arguments startingIndex and count go through unchanged.
        /// totalCount and allItemsCount come back as out parameters in the same round trip as the
        /// page of items.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheItem> GetMyobCacheItems(out int totalCount, out int allItemsCount, bool activeOnly, string searchText, int startingIndex, int count) {
            return base.Channel.GetMyobCacheItems(out totalCount, out allItemsCount, activeOnly, searchText, startingIndex, count);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheTaxCode> GetMyobTaxCodes() {
            return base.Channel.GetMyobTaxCodes();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCostCentre> GetMyobCostCentres() {
            return base.Channel.GetMyobCostCentres();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheAccount> GetMyobAccounts() {
            return base.Channel.GetMyobAccounts();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheActivity> GetMyobActivities() {
            return base.Channel.GetMyobActivities();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheLocation> GetMyobLocations() {
            return base.Channel.GetMyobLocations();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheCustomList> GetMyobCustomLists() {
            return base.Channel.GetMyobCustomLists();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCachePaymentMethod> GetMyobPaymentMethods() {
            return base.Channel.GetMyobPaymentMethods();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheShippingMethod> GetMyobShippingMethods() {
            return base.Channel.GetMyobShippingMethods();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheReferralSource> GetMyobReferralSources() {
            return base.Channel.GetMyobReferralSources();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.MyobCacheJob> GetMyobJobs() {
            return base.Channel.GetMyobJobs();
        }
        
        /// <summary>
        /// Returns one sale by ID. The cache methods above return lists of MyobCache types, whereas
        /// this one returns a MyobSale.
        /// </summary>
        public fennevia.AFM.Shared.MyobSale GetMyobSale(int saleID) {
            return base.Channel.GetMyobSale(saleID);
        }
        
        /// <summary>
        /// This and the three chart methods below all take a card record ID and return an AFMChart
        /// built by the service.
        /// </summary>
        public fennevia.AFM.Shared.AFMChart GetMyobInvoiceChart(int cardRecordID) {
            return base.Channel.GetMyobInvoiceChart(cardRecordID);
        }
        
        public fennevia.AFM.Shared.AFMChart GetMyobItemSalesChart(int cardRecordID) {
            return base.Channel.GetMyobItemSalesChart(cardRecordID);
        }
        
        public fennevia.AFM.Shared.AFMChart GetMyobPurchasesChart(int cardRecordID) {
            return base.Channel.GetMyobPurchasesChart(cardRecordID);
        }
        
        public fennevia.AFM.Shared.AFMChart GetMyobItemPurchasesChart(int cardRecordID) {
            return base.Channel.GetMyobItemPurchasesChart(cardRecordID);
        }
        
        /// <summary>
        /// Pairs with SetAddUpdateBatchDetails: read the current details, change them and send the
        /// whole object back.
        /// </summary>
        public fennevia.AFM.Shared.AddUpdateBatchDetails GetAddUpdateBatchDetails() {
            return base.Channel.GetAddUpdateBatchDetails();
        }
        
        public void SetAddUpdateBatchDetails(fennevia.AFM.Shared.AddUpdateBatchDetails newDetails) {
            base.Channel.SetAddUpdateBatchDetails(newDetails);
        }
        
        public fennevia.AFM.Shared.MyobCard LoadExistingCard(fennevia.AFM.Shared.MyobCard myobCard) {
            return base.Channel.LoadExistingCard(myobCard);
        }
        
        /// <summary>
        /// refreshCache is forwarded as given. The AddUpdateResult comes from the service, not from
        /// anything computed here.
        /// </summary>
        public fennevia.AFM.Shared.AddUpdateResult AddUpdateCard(fennevia.AFM.Shared.MyobCard card, bool refreshCache) {
            return base.Channel.AddUpdateCard(card, refreshCache);
        }
        
        public int InsertSale(fennevia.AFM.Shared.MyobSale sale) {
            return base.Channel.InsertSale(sale);
        }
        
        /// <summary>
        /// fromDate and toDate are nullable and either one may be sent as null. How an open bound
        /// is treated is up to the service.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<int> FindInvoiceNumber(out string selectedInvoiceNumber, string invoiceNumber, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindInvoiceNumber(out selectedInvoiceNumber, invoiceNumber, fromDate, toDate);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<int> FindItemDescription(string itemDescription, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindItemDescription(itemDescription, fromDate, toDate);
        }
        
        /// <summary>
        /// value is a double, so an amount compared on the service is subject to floating-point
        /// rounding.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<int> FindCardsOutstanding(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindCardsOutstanding(value, fromDate, toDate);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<int> FindCardsTotalPaid(double value, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate) {
            return base.Channel.FindCardsTotalPaid(value, fromDate, toDate);
        }
        
        public void ActivateTrialFromConfig() {
            base.Channel.ActivateTrialFromConfig();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<fennevia.AFM.Shared.AFMRegistration> GetCurrentRegistrations() {
            return base.Channel.GetCurrentRegistrations();
        }
        
        public void AddRegistration(fennevia.AFM.Shared.AFMRegistration registration) {
            base.Channel.AddRegistration(registration);
        }
        
        /// <summary>
        /// Both arguments are AFMRegistration, so passing them in the wrong order still compiles;
        /// the existing registration must come first.
        /// </summary>
        public void RenewRegistration(fennevia.AFM.Shared.AFMRegistration existingRegistration, fennevia.AFM.Shared.AFMRegistration registration) {
            base.Channel.RenewRegistration(existingRegistration, registration);
        }
    }
}
