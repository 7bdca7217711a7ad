/*
 * xUnit tests in the "Server" collection that call the service's read and settings operations
 * through the shared fixture's client and check the results against the sample data and the chart
 * rows from MakeCompanyFile. Tests that change ConfigHelper settings, registrations, mapping or
 * batch details put back the earlier values in finally blocks. Where the server must re-read
 * settings they also call Reload, so later tests in the collection start from the fixture's state.
 * Some tests work on copies made by CopyCompanyFile, while the cache refresh test writes rows into
 * the shared file itself, and those rows stay there.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;
using fennevia.AFM.Shared;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// The server's read and settings jobs (S2-S10, S13, S14, S19, S20) through a WCF client, on the fixture's company file
    /// </summary>
    [Collection("Server")]
    public class ServerReadJobsTests
    {
        private readonly ServerFixture server;
        /// <summary>
        /// Reads the fixture's client each time, so every test talks to the same channel.
        /// </summary>
        private IAFMService Client { get { return server.Client; } }

        public ServerReadJobsTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Copies the shared file under a new afm-copy- name and runs the SQL only on the copy,
        /// leaving the shared file unchanged.
        /// </summary>
        private string CopyCompanyFile(string sql)
        {
            string copy = Path.Combine(Path.GetTempPath(), "afm-copy-" + Guid.NewGuid().ToString("N") + ".myo");
            File.Copy(server.CompanyFile, copy);
            ServerFixture.Execute(copy, sql);
            return copy;
        }

        /// <summary>
        /// ConfigHelper is process-wide and the service runs in this process, so values the test
        /// assigns take effect in the server with no reload. The steps run in order: no trial gives
        /// the trial message, then a link password makes login required and rejects a wrong one,
        /// then an expired trial rejects the right password.
        /// </summary>
        [Fact]
        public void LoginAnswersTheLinkPasswordAndTheLicenceChecks()
        {
            string message;
            int resultCode;
            try
            {
                Assert.False(Client.IsLoginRequired());
                Assert.Null(Client.Login("", "Admin", out message, out resultCode));
                Assert.StartsWith("No trial period has been setup for this server.", message);

                // Stores the encrypted form; the later Login with the same plain text passes the
                // password check and reaches the trial check.
                ConfigHelper.EncryptedLinkPassword = AFMSecurity.Encrypt("link secret", "<LINK_PASSWORD_KEY>");
                Assert.True(Client.IsLoginRequired());
                Assert.Null(Client.Login("wrong", "Admin", out message, out resultCode));
                Assert.StartsWith("The AFM password provided is incorrect.", message);

                // ExpiryDate is yesterday, and ActivateTrialFromConfig makes the server take up
                // the new TrialLicense XML.
                ConfigHelper.TrialLicense = new AFMRegistration { InstallID = "", UnlockCode = "", ExpiryDate = DateTime.Today.AddDays(-1) }.GetXML();
                Client.ActivateTrialFromConfig();
                Assert.Null(Client.Login("link secret", "Admin", out message, out resultCode));
                Assert.StartsWith("The trial period has expired.", message);
            }
            finally
            {
                // Clears both settings and reactivates the trial from config so later tests log in
                // under the fixture's starting state.
                ConfigHelper.EncryptedLinkPassword = "";
                ConfigHelper.TrialLicense = "";
                Client.ActivateTrialFromConfig();
            }
        }

        [Fact]
        public void RegistrationsAreAddedAndRenewedButACodeNotValidForThisMachineGivesNoSeat()
        {
            var registration = new AFMRegistration { InstallID = "2345-6789-ABCD-EF-GH-JKLM-NPQR-ST", UnlockCode = "2345-6789-ABCD-EFGH-JK", ExpiryDate = DateTime.Today.AddYears(1) };
            var renewed = new AFMRegistration { InstallID = registration.InstallID, UnlockCode = "2345-6789-ABCD-EFGH-LM", ExpiryDate = DateTime.Today.AddYears(2), AssignedACTUsername = "Admin" };
            string message;
            int resultCode;
            try
            {
                Assert.Empty(Client.GetCurrentRegistrations());
                Client.AddRegistration(registration);
                // Adding the same registration a second time must not add a second entry: the next
                // assertion expects exactly one unlock code.
                Client.AddRegistration(registration);
                Assert.Equal(new[] { registration.UnlockCode }, Client.GetCurrentRegistrations().Select(reg => reg.UnlockCode));
                // With the registration present, login still reports no trial, and no username is
                // assigned to the registration.
                Assert.Null(Client.Login("", "Admin", out message, out resultCode));
                Assert.StartsWith("No trial period has been setup for this server.", message);
                Assert.True(String.IsNullOrEmpty(Client.GetCurrentRegistrations().Single().AssignedACTUsername));

                // Renewing replaces the old registration with the renewed one, which carries the
                // username Admin. Login and the licensed cache call then report an expired user
                // licence.
                Client.RenewRegistration(registration, renewed);
                Assert.Equal(new[] { renewed.UnlockCode }, Client.GetCurrentRegistrations().Select(reg => reg.UnlockCode));
                Assert.Null(Client.Login("", "Admin", out message, out resultCode));
                Assert.StartsWith("Your user license has expired", message);
                // The licence failure comes back as a typed fault whose Detail carries the
                // message.
                var fault = Assert.Throws<FaultException<AFMFault>>(() => Client.GetMyobCacheCustomerCard(1, "Admin"));
                Assert.StartsWith("Your user license has expired.", fault.Detail.Message);
            }
            finally
            {
                // Resets the registrations XML and reloads so the server drops the renewed
                // registration.
                ConfigHelper.Registrations = "<AFMRegistrations />";
                server.Reload();
            }
        }

        /// <summary>
        /// Also the MYOB AccountRight 2011 driver's SQL (through the stand-in's 2011 data source)
        /// </summary>
        [Fact]
        public void ReloadReadsTheChangedSettings()
        {
            string copy = CopyCompanyFile("INSERT INTO Customers (CardRecordID, CardIdentification, Name, LastName, FirstName, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance, OnHold) VALUES (60, '*None', 'Reload Test Pty Ltd', 'Reload Test Pty Ltd', '', 'N', 'N', 1, 3, 0, 0, 'N')");
            try
            {
                // The chained assignment points both the read and write paths at the copy before
                // the driver is switched and the settings reloaded.
                ConfigHelper.MyobWriteDatafilePath = ConfigHelper.MyobReadDatafilePath = copy;
                ConfigHelper.MyobDriver = "MYOB_AccountRight_2011";
                server.Reload();
                Assert.Contains("Reload Test Pty Ltd", Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
                Assert.Equal("Chart chairs", Client.GetMyobCachePurchaseLines(101).Single().Description);
            }
            finally
            {
                ConfigHelper.MyobDriver = "MYOAU1001";
                ConfigHelper.MyobWriteDatafilePath = ConfigHelper.MyobReadDatafilePath = server.CompanyFile;
                server.Reload();
            }
            // Checked after the finally block: card 60 only exists in the copy, so its absence
            // shows the reload went back to the shared file.
            Assert.DoesNotContain("Reload Test Pty Ltd", Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
        }

        [Fact]
        public void ConnectionTestsAndDatafileDetailsUseTheGivenDriverAndFile()
        {
            // Only the copy gets the new company name, so the two detail calls below tell the
            // files apart by path regardless of the current settings.
            string copy = CopyCompanyFile("UPDATE DataFileInformation SET CompanyName = 'Copied Company'");
            Assert.True(Client.TestConnection());
            Assert.True(Client.AreCategoriesInUse());
            Assert.Equal("Clearwater Office Supplies Pty Ltd", Client.GetMyobDatafileDetails(server.CompanyFile, "", "AFM", "").CompanyName);
            Assert.Equal("Copied Company", Client.GetMyobDatafileDetails(copy, "", "AFM", "").CompanyName);
            Assert.True(Client.TestCustomConnection("MYOAU1001", copy, "", "AFM", ""));
            Assert.True(Client.TestCustomConnection("MYOB_AccountRight_2011", copy, "", "AFM", ""));
            // ThrowsAny also accepts derived types such as FaultException<AFMFault>, so any fault
            // from a missing folder passes.
            Assert.ThrowsAny<FaultException>(() => Client.TestCustomConnection("MYOAU1001", "/nonexistent/folder/company.myo", "", "AFM", ""));
        }

        [Fact]
        public void CacheRefreshesReadTheCompanyFileAgain()
        {
            // Both statements write straight to the shared file, bypassing the server, so only an
            // explicit refresh can make the cache show them. Card 61 and the new quantity stay for
            // later tests.
            ServerFixture.Execute(server.CompanyFile, "INSERT INTO Customers (CardRecordID, CardIdentification, Name, LastName, FirstName, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance, OnHold) VALUES (61, '*None', 'Refresh Test Pty Ltd', 'Refresh Test Pty Ltd', '', 'N', 'N', 1, 3, 0, 0, 'N')");
            ServerFixture.Execute(server.CompanyFile, "UPDATE Items SET QuantityOnHand = 7 WHERE ItemNumber = 'F-900'");
            Client.RefreshCardsCache();
            Assert.Contains("Refresh Test Pty Ltd", Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
            Client.RefreshItemsCache();
            int totalCount, allItemsCount;
            // The first argument false includes inactive items. F-900 is inactive, since the
            // paging test finds it only with false.
            Assert.Equal(7, Client.GetMyobCacheItems(false, "F-900", 0, 10, out totalCount, out allItemsCount).Single().QuantityOnHand);
            Client.RefreshEntireCache();
            Assert.Contains("Refresh Test Pty Ltd", Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
        }

        [Fact]
        public void CardsAddressesAndEmployees()
        {
            Assert.Contains("Citizen, Jane", Client.GetAllMyobCacheCustomerCards().Select(card => card.Name));
            Assert.Contains("Jones, Peter", Client.GetAllMyobCacheSupplierCards().Select(card => card.Name));
            Assert.Equal("12 Harbour Street", Client.GetMyobCacheCardAddresses(1).First(address => address.Location == 1).StreetLine1);
            Assert.Equal(new[] { "Seller, Sam" }, Client.GetMyobCacheActiveEmployees().Select(employee => employee.Name));
            // The second argument is a card-type letter: "C" for customers, "S" for suppliers.
            MyobCard customer = Client.GetMyobCardUsingRecordID(1, "C");
            Assert.Equal(new object[] { "Citizen", "Jane", MyobCardType.CustomerCard }, new object[] { customer.CoLastName, customer.FirstName, customer.CardType });
            Assert.Equal(MyobCardType.SupplierCard, Client.GetMyobCardUsingRecordID(5, "S").CardType);
            // The cache's card needs a user licence
            Assert.Throws<FaultException<AFMFault>>(() => Client.GetMyobCacheSupplierCard(5, "Admin"));
        }

        [Fact]
        public void SalesPurchasesTheirLinesAndOneSale()
        {
            var sales = Client.GetMyobCacheSales(40, true);
            Assert.Equal(new[] { 101, 102, 103, 104, 105, 106 }, sales.Select(sale => sale.SaleID).OrderBy(id => id));
            // Sales come back newest first: 105 is dated next month and 106 thirteen months ago.
            Assert.Equal(new[] { 105, 106 }, new[] { sales.First().SaleID, sales.Last().SaleID });
            Assert.Equal("J101 (Office fit-out)", sales.Single(sale => sale.SaleID == 101).Jobs.Single().JobNumberName);
            Assert.Equal("Chart desk", Client.GetMyobCacheSaleLines(101).Single().Description);
            // Purchases are also newest first: 102 is next month, 101 two months ago and 103
            // eleven months ago.
            Assert.Equal(new[] { 102, 101, 103 }, Client.GetMyobCachePurchases(41).Select(purchase => purchase.PurchaseID));
            Assert.Equal("Chart chairs", Client.GetMyobCachePurchaseLines(101).Single().Description);

            MyobSale sale101 = Client.GetMyobSale(101);
            // The invoice number comes back padded to eight digits, as the sale template stored
            // it.
            Assert.Equal(new object[] { "00000101", MyobSaleType.Item, "Courier", "Seller", "D-100" },
                new object[] { sale101.InvoiceNumber, sale101.SaleType, sale101.ShipVia, sale101.SalespersonLastName, sale101.SaleLines.Single().ItemNumber });
        }

        [Fact]
        public void ItemsArePagedSearchedAndGivenTheirLocations()
        {
            int totalCount, allItemsCount;
            // Four active items come back sorted by item number. totalCount counts the matches and
            // allItemsCount counts every item, including inactive F-900.
            var active = Client.GetMyobCacheItems(true, null, 0, 500, out totalCount, out allItemsCount);
            Assert.Equal(new[] { "C-200", "D-100", "INST", "P-300" }, active.Select(item => item.ItemNumber));
            Assert.Equal(new[] { 4, 5 }, new[] { totalCount, allItemsCount });
            // active[1] is D-100, which holds stock in two locations.
            Assert.Equal(new[] { 8.0, 4.0 }, active[1].Locations.Select(location => location.QuantityOnHand));
            Assert.Equal(1, active[2].Locations.Single().LocationID);

            // The third argument is an offset, not a page number: starting at 1 and taking 2 gives
            // the second and third items. Starting at 5, past the four matches, gives nothing.
            Assert.Equal(new[] { "D-100", "INST" }, Client.GetMyobCacheItems(true, null, 1, 2, out totalCount, out allItemsCount).Select(item => item.ItemNumber));
            Assert.Equal(4, totalCount);
            Assert.Empty(Client.GetMyobCacheItems(true, null, 5, 2, out totalCount, out allItemsCount));
            // "DESK" finds D-100 although its item number does not contain it, and "f-9" finds
            // F-900, so the search also looks beyond item numbers and ignores case.
            Assert.Equal(new[] { "D-100" }, Client.GetMyobCacheItems(true, "DESK", 0, 10, out totalCount, out allItemsCount).Select(item => item.ItemNumber));
            Assert.Equal(new[] { "F-900" }, Client.GetMyobCacheItems(false, "f-9", 0, 10, out totalCount, out allItemsCount).Select(item => item.ItemNumber));
            Assert.Empty(Client.GetMyobCacheItems(true, "f-9", 0, 10, out totalCount, out allItemsCount));
        }

        [Fact]
        public void ReferenceLists()
        {
            Assert.Equal(4, Client.GetMyobTaxCodes().Count);
            Assert.Equal(new[] { "MEL (Melbourne)", "SYD (Sydney)" }, Client.GetMyobCostCentres().Select(centre => centre.CostCentreIdentName));
            Assert.Equal("1-1200 (Trade debtors)", Client.GetMyobAccounts().First().AccountNumberName);
            Assert.Equal(new[] { "CONSULT (Consulting)", "TRAVEL (Travel time)" }, Client.GetMyobActivities().Select(activity => activity.ActivityNumberName));
            Assert.Equal(new[] { "PRI (Primary Location)", "WH2 (Warehouse 2)" }, Client.GetMyobLocations().Select(location => location.LocationIdentName));
            Assert.Equal(6, Client.GetMyobCustomLists().Count);
            Assert.Equal(new[] { "Cash", "Cheque", "Visa" }, Client.GetMyobPaymentMethods().Select(method => method.PaymentMethod));
            Assert.Equal(new[] { "Air freight", "Courier", "Pick up" }, Client.GetMyobShippingMethods().Select(method => method.ShippingMethod));
            Assert.Equal(new[] { "Referral", "Trade show", "Web site" }, Client.GetMyobReferralSources().Select(source => source.Description));
            Assert.Equal(new[] { "J101 (Office fit-out)", "J102 (Warehouse upgrade)" }, Client.GetMyobJobs().Select(job => job.JobNumberName));
        }

        [Fact]
        public void ChartsShowTheLast12MonthsOnly()
        {
            // Twelve monthly buckets, oldest first: index 0 is eleven months ago and index 11 is
            // this month.
            AFMChart invoices = Client.GetMyobInvoiceChart(40);
            Assert.Equal(12, invoices.ChartItems.Count);
            Assert.Equal(DateTime.Today.AddMonths(-11).ToString("MMMM yyyy"), invoices.ChartItems[0].Key);
            // 11 months ago only (not next month's sale), 3 months ago, this month without the quote
            Assert.Equal(new[] { 55.0, 220, 110 }, new[] { 0, 8, 11 }.Select(i => invoices.ChartItems[i].Value));
            // 385 = 55 + 220 + 110. Sale 105 (next month), sale 106 (thirteen months ago) and
            // quote 104 are left out, but paid sale 101 counts at its tax-inclusive total.
            Assert.Equal(385, invoices.ChartItems.Sum(item => item.Value));
            AFMChart purchases = Client.GetMyobPurchasesChart(41);
            // Index 9 is two months ago. 396 = 66 + 330, without purchase 102, which is dated next
            // month.
            Assert.Equal(new[] { 66.0, 330 }, new[] { 0, 9 }.Select(i => purchases.ChartItems[i].Value));
            Assert.Equal(396, purchases.ChartItems.Sum(item => item.Value));

            AFMChart itemSales = Client.GetMyobItemSalesChart(40);
            Assert.Equal(new[] { "P-300 (Printer paper)", "D-100 (Office desk)" }, itemSales.ChartItems.Select(item => item.Key));
            // D-100's 165 = 110 (sale 101) + 55 (sale 103); quote 104's 1100 is not counted.
            Assert.Equal(165, itemSales.ChartItems[1].Value);
            // C-200 leads with the chairs from purchases 101 and 103; the desk purchase falls
            // outside the window.
            Assert.Equal("C-200 (Office chair)", Client.GetMyobItemPurchasesChart(41).ChartItems.First().Key);
        }

        [Fact]
        public void FindFiltersWithAndWithoutDates()
        {
            // A null bound leaves that side of the date range open.
            DateTime? none = null, lastMonth = DateTime.Today.AddMonths(-1), today = DateTime.Today, fourMonthsAgo = DateTime.Today.AddMonths(-4), twoMonthsAgo = DateTime.Today.AddMonths(-2);
            string selected;
            // "102" matches the stored "00000102", and selected returns the stored form.
            Assert.Equal(new[] { 40 }, Client.FindInvoiceNumber("102", out selected, none, none));
            Assert.Equal("00000102", selected);
            // Sale 102 is three months old, so a range from last month to today misses it.
            Assert.Empty(Client.FindInvoiceNumber("102", out selected, lastMonth, today));
            Assert.Equal(new[] { 40 }, Client.FindInvoiceNumber("00000102", out selected, fourMonthsAgo, twoMonthsAgo));

            // Matching ignores case, and each matching line adds its card, so sales 102, 105 and
            // 106 give card 40 three times. The date range keeps only sale 102.
            Assert.Equal(new[] { 40, 40, 40 }, Client.FindItemDescription("CHART PAPER", none, none));
            Assert.Equal(new[] { 40 }, Client.FindItemDescription("chart paper", fourMonthsAgo, twoMonthsAgo));

            Assert.Contains(40, Client.FindCardsOutstanding(200, none, none));
            // Only sales dated in the range count: last month to today holds sales 101 and 104,
            // and both owe nothing.
            Assert.DoesNotContain(40, Client.FindCardsOutstanding(200, lastMonth, today));
            Assert.Contains(40, Client.FindCardsOutstanding(200, fourMonthsAgo, twoMonthsAgo));
            Assert.Contains(40, Client.FindCardsTotalPaid(100, none, none));
            // Four to two months ago holds only sale 102, which has nothing paid, while sale 101's
            // 110 paid is this month.
            Assert.DoesNotContain(40, Client.FindCardsTotalPaid(100, fourMonthsAgo, twoMonthsAgo));
        }

        [Fact]
        public void MappingIsReadUnderTheNamesItIsSavedUnderAndUpdated()
        {
            string original = Client.GetMappingDictionaryXML();
            try
            {
                var mapping = new MappingDictionary();
                mapping.LoadXML(original);
                // The saved mapping must have an entry for every MappingType value.
                Assert.Equal(Enum.GetValues(typeof(MappingType)).Cast<MappingType>().OrderBy(type => type), mapping.Keys.OrderBy(type => type));
                ActContact contact = new MappingHelper(mapping, Client.GetMyobCustomLists()).ConvertFromMyobCard(Client.GetMyobCardUsingRecordID(1, "C"));
                Assert.Equal(new object[] { "Citizen", "Jane", 1 }, new object[] { contact.LastName, contact.FirstName, contact.MyobCustomerRecordID });

                mapping[MappingType.CompanyFromMyob].Single(info => info.MyobFieldID == 95).ActFieldName = "TBL_CONTACT.CUSTOMER_ID";
                Client.UpdateMappingDictionary(mapping.GetXML());
                Assert.Contains("TBL_CONTACT.CUSTOMER_ID", Client.GetMappingDictionaryXML());
                var saved = new MappingManager();
                saved.Load();
                // A new MappingManager loaded in the test process sees the change, so the update
                // was stored where Load reads, not only held by the service.
                Assert.Equal("TBL_CONTACT.CUSTOMER_ID", saved.MappingDictionary[MappingType.CompanyFromMyob].Single(info => info.MyobFieldID == 95).ActFieldName);
            }
            finally
            {
                // Puts back the XML read at the start, even if an assertion failed.
                Client.UpdateMappingDictionary(original);
            }
        }

        [Fact]
        public void BatchDetailsAreSavedInTheSettings()
        {
            // Saves the current details so the finally block can write them back after the round
            // trip.
            AddUpdateBatchDetails original = Client.GetAddUpdateBatchDetails();
            try
            {
                Client.SetAddUpdateBatchDetails(new AddUpdateBatchDetails { LastRun = new DateTime(2026, 3, 4, 5, 6, 7), FieldName = "TBL_CONTACT.CITY", FieldOperator = "=", FieldValue = "Sydney" });
                AddUpdateBatchDetails details = Client.GetAddUpdateBatchDetails();
                Assert.Equal(new object[] { new DateTime(2026, 3, 4, 5, 6, 7), "TBL_CONTACT.CITY", "=", "Sydney" }, new object[] { details.LastRun, details.FieldName, details.FieldOperator, details.FieldValue });
            }
            finally
            {
                Client.SetAddUpdateBatchDetails(original);
            }
        }
    }
}
