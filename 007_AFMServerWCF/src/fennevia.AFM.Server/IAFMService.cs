/*
 * Declares the WCF service contract that the server exposes to its clients. It covers connection
 * and login checks, cache refreshes, reads of cached card, sale, purchase, item and list data,
 * chart data, exchange of the field mapping as XML, writes of cards and sales, searches that
 * return lists of IDs, and registration handling. The contract sets no call order: every operation
 * is a separate request and reply. Only operations that declare a FaultContract for AFMFault can
 * pass a typed AFMFault back to the client; failures in the others carry no declared fault detail.
 */
using System;
using System.Collections.Generic;
using fennevia.AFM.Shared;
using System.ServiceModel;

namespace fennevia.AFM.Server
{
    #region Interface
    /// <summary>
    /// ServiceKnownType registers each listed type with the data contract serializer for every
    /// operation on this contract. This lets instances of these types be sent or received in places
    /// where an operation's own signature does not name them.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(AFMChart))]
    [ServiceKnownType(typeof(MyobCachePurchase))]
    [ServiceKnownType(typeof(MyobUnassignedCard))]
    [ServiceKnownType(typeof(MappingInfo))]
    [ServiceKnownType(typeof(MyobCard))]
    [ServiceKnownType(typeof(MyobCacheCustomerCard))]
    [ServiceKnownType(typeof(MyobCacheSupplierCard))]
    [ServiceKnownType(typeof(MyobCacheCardLite))]
    [ServiceKnownType(typeof(MyobCacheSale))]
    [ServiceKnownType(typeof(MyobCacheSaleLine))]
    [ServiceKnownType(typeof(AFMAttribute))]
    [ServiceKnownType(typeof(AFMChartItem))]
    [ServiceKnownType(typeof(AFMUser))]
    [ServiceKnownType(typeof(AFMAttributes))]
    public interface IAFMService
    {
        /// <summary>
        /// Neither Ping nor ReloadConfiguration declares a fault contract, so a failure in either
        /// reaches the client without AFMFault detail.
        /// </summary>
        [OperationContract]
        bool Ping();

        [OperationContract]
        void ReloadConfiguration();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        bool TestConnection();

        /// <summary>
        /// TestConnection takes no arguments, while this counterpart takes the driver, both paths
        /// and the credentials in the call itself. Both return a bool and can also raise AFMFault,
        /// so a client has to handle both outcomes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        bool TestCustomConnection(string driver, string datafilePath, string executablePath, string username, string password);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void TestActConnection();

        /// <summary>
        /// TestActConnection and TestCustomActConnection return void, so a failed test can only be
        /// reported to the client as a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void TestCustomActConnection(string padFilename, string username, string password);

        [OperationContract]
        bool IsLoginRequired();

        /// <summary>
        /// The two out parameters travel back in the same reply message as the returned AFMUser, so
        /// one call yields the user, the message and the result code. No fault contract is declared
        /// here.
        /// </summary>
        [OperationContract]
        AFMUser Login(string password, string actUsername, out string message, out int resultCode);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void RefreshEntireCache();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void RefreshCardsCache();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void RefreshItemsCache();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void ValidateActFields(string padFilename, string username, string password, string mappingXML);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void ForceProcessorStart();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void ForceAutoImport();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        void ForceAutoLink();

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        List<String> GetUserLogons(string padFilename, string username, string password);

        [OperationContract]
        AFMProcessorStatus GetProcessorStatus();

        /// <summary>
        /// GetUserLogons takes the same three connection arguments and declares AFMFault; this
        /// operation does not.
        /// </summary>
        [OperationContract]
        List<ActFieldInfo> GetAllFields(string padFilename, string username, string password, bool includeReadOnlyFields);

        /// <summary>
        /// Mapping data crosses this contract as an XML string in both directions, here and in
        /// UpdateMappingDictionary, rather than as a MappingDictionary object.
        /// </summary>
        [OperationContract]
        string GetMappingDictionaryXML();

        [OperationContract]
        void UpdateMappingDictionary(string mappingDictionaryXML);

        [OperationContract]
        bool AreCategoriesInUse();

        [OperationContract]
        MyobDatafileDetails GetMyobDatafileDetails(string datafilePath, string executablePath, string username, string password);

        [OperationContract]
        MyobCard GetMyobCardUsingRecordID(int cardRecordID, string cardTypeID);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        MyobCacheCustomerCard GetMyobCacheCustomerCard(int cardRecordID, string username);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        MyobCacheSupplierCard GetMyobCacheSupplierCard(int cardRecordID, string username);

        [OperationContract]
        List<MyobCacheCardLite> GetAllMyobCacheCustomerCards();

        [OperationContract]
        List<MyobCacheCardLite> GetAllMyobCacheSupplierCards();

        [OperationContract]
        List<MyobCacheCardAddress> GetMyobCacheCardAddresses(int cardRecordID);

        [OperationContract]
        List<MyobCacheSale> GetMyobCacheSales(int cardRecordID, bool includeJobDetails);

        [OperationContract]
        List<MyobCacheSaleLine> GetMyobCacheSaleLines(int saleID);

        [OperationContract]
        List<MyobCachePurchase> GetMyobCachePurchases(int cardRecordID);

        [OperationContract]
        List<MyobCachePurchaseLine> GetMyobCachePurchaseLines(int purchaseID);

        [OperationContract]
        List<MyobCacheEmployee> GetMyobCacheActiveEmployees();

        /// <summary>
        /// The startingIndex and count arguments select a slice of the items. totalCount and
        /// allItemsCount come back as out values in the same reply as that list.
        /// </summary>
        [OperationContract]
        List<MyobCacheItem> GetMyobCacheItems(bool activeOnly, string searchText, int startingIndex, int count, out int totalCount, out int allItemsCount);

        [OperationContract]
        List<MyobCacheTaxCode> GetMyobTaxCodes();

        [OperationContract]
        List<MyobCacheCostCentre> GetMyobCostCentres();

        [OperationContract]
        List<MyobCacheAccount> GetMyobAccounts();

        [OperationContract]
        List<MyobCacheActivity> GetMyobActivities();

        [OperationContract]
        List<MyobCacheLocation> GetMyobLocations();

        [OperationContract]
        List<MyobCacheCustomList> GetMyobCustomLists();

        [OperationContract]
        List<MyobCachePaymentMethod> GetMyobPaymentMethods();

        [OperationContract]
        List<MyobCacheShippingMethod> GetMyobShippingMethods();

        [OperationContract]
        List<MyobCacheReferralSource> GetMyobReferralSources();

        [OperationContract]
        List<MyobCacheJob> GetMyobJobs();

        [OperationContract]
        MyobSale GetMyobSale(int saleID);

        [OperationContract]
        AFMChart GetMyobInvoiceChart(int cardRecordID);

        [OperationContract]
        AFMChart GetMyobItemSalesChart(int cardRecordID);

        [OperationContract]
        AFMChart GetMyobPurchasesChart(int cardRecordID);

        [OperationContract]
        AFMChart GetMyobItemPurchasesChart(int cardRecordID);

        [OperationContract]
        AddUpdateBatchDetails GetAddUpdateBatchDetails();

        [OperationContract]
        void SetAddUpdateBatchDetails(AddUpdateBatchDetails newDetails);

        [OperationContract]
        MyobCard LoadExistingCard(MyobCard myobCard);

        /// <summary>
        /// Declares AFMFault, so a failed add or update can reach the client as a typed fault. The
        /// client chooses refreshCache separately on each call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        AddUpdateResult AddUpdateCard(MyobCard card, bool refreshCache);

        [OperationContract]
        [FaultContract(typeof(AFMFault))]
        int InsertSale(MyobSale sale);

        /// <summary>
        /// Because fromDate and toDate are nullable, a client may send either one or both as null.
        /// This search also returns selectedInvoiceNumber as an out value in the same reply as the
        /// ID list.
        /// </summary>
        [OperationContract]
        List<int> FindInvoiceNumber(string invoiceNumber, out string selectedInvoiceNumber, DateTime? fromDate, DateTime? toDate);

        [OperationContract]
        List<int> FindItemDescription(string itemDescription, DateTime? fromDate, DateTime? toDate);

        [OperationContract]
        List<int> FindCardsOutstanding(double value, DateTime? fromDate, DateTime? toDate);

        [OperationContract]
        List<int> FindCardsTotalPaid(double value, DateTime? fromDate, DateTime? toDate);

        [OperationContract]
        void ActivateTrialFromConfig();

        [OperationContract]
        List<AFMRegistration> GetCurrentRegistrations();

        [OperationContract]
        void AddRegistration(AFMRegistration registration);

        /// <summary>
        /// Takes both the existing registration and the replacement, so the service receives the
        /// two together in a single request.
        /// </summary>
        [OperationContract]
        void RenewRegistration(AFMRegistration existingRegistration, AFMRegistration registration);
    }
    #endregion
}
