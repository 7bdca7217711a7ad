/*
 * xUnit tests in the "Server" collection that write through the client. Cards are built from
 * contact attributes with the server's own mapping and custom lists, sent to AddUpdateCard, and
 * read back from the cache and by name. Item sales go to InsertSale and are read back the same
 * way. Each test adds cards under its own "T6b" name, and those rows stay in the shared company
 * file, so the per-name counts hold only while each name is added by one test. Import errors
 * arrive as FaultException<AFMFault> flagged as user exceptions. One test switches to the 2011
 * driver and runs a SalesCache directly, restoring the driver afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;
using fennevia.AFM.Shared;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// S11 (add/update a MYOB card from an ACT! contact, LoadExistingCard) and S12 (InsertSale) through the WCF client,
    /// down to the MYOB stand-in's import triggers and back. The cards made here are named "T6b ..." and the sales go to them.
    /// </summary>
    [Collection("Server")]
    public class ServerWriteJobsTests
    {
        private readonly ServerFixture fixture;
        private readonly IAFMService client;

        public ServerWriteJobsTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            client = fixture.Client;
        }

        /// <summary>
        /// An ACT! contact as the client's ActHelper.GetActContact hands it on, turned into a card with the server's mapping (MultipleAddUpdateControl)
        /// </summary>
        private MyobCard CardFromContact(string company, string city, object recordID)
        {
            // A null recordID makes a new card, while an existing CardRecordID makes AddUpdateCard
            // update that card.
            var contact = new ActContact();
            contact.SetAttribute("TBL_CONTACT.COMPANYNAME", company);
            contact.SetAttribute("TBL_CONTACT.BUSINESS_LINE1", "1 Main St");
            contact.SetAttribute("TBL_CONTACT.BUSINESS_CITY", city);
            contact.SetAttribute("_MyobCustomerRecordID", recordID);
            var mapping = new MappingDictionary();
            // The mapping and custom lists are fetched from the server on each call, so a
            // conversion always uses the server's current settings.
            mapping.LoadXML(client.GetMappingDictionaryXML());
            return new MappingHelper(mapping, client.GetMyobCustomLists()).ConvertFromActContact(contact, MyobCardType.CustomerCard);
        }

        private int AddCard(string company)
        {
            // Returns the CardRecordID the server reports for the card it added.
            return client.AddUpdateCard(CardFromContact(company, "Perth", null), true).CardRecordID;
        }

        [Fact]
        public void NewCardFromAnActContactIsInMyobAndFoundAgain()
        {
            int id = AddCard("T6b New Card");

            Assert.True(id > 0);
            Assert.Contains(client.GetAllMyobCacheCustomerCards(), card => card.CardRecordID == id && card.Name == "T6b New Card");
            // CardRecordID 0 makes the lookup go by name, and the returned card carries the
            // address attributes mapped from the contact.
            MyobCard found = client.LoadExistingCard(new MyobCard { CoLastName = "T6b New Card", CardRecordID = 0 });
            Assert.Equal(id, found.CardRecordID);
            Assert.Equal("1 Main St", found.Attributes.GetByName("Address1AddressLine1").Value);
            Assert.Equal("Perth", found.Attributes.GetByName("Address1City").Value);
        }

        // A custom list is sent to MYOB as the ID of the list entry whose text the ACT! field holds
        [Fact]
        public void CustomListTextBecomesTheListEntrysID()
        {
            // The mapping holds this one entry only, so CustomList1 is the only field mapped. The
            // expected ID 2 comes from the custom lists the server returns.
            var mapping = new MappingDictionary { { MappingType.CompanyToMyob, new List<MappingInfo> { new MappingInfo { MyobFieldID = 89, MyobFieldName = "CustomList1", ActFieldName = "TBL_CONTACT.USER1" } } } };
            var contact = new ActContact();
            contact.SetAttribute("TBL_CONTACT.COMPANYNAME", "T6b Wholesale");
            contact.SetAttribute("TBL_CONTACT.USER1", "wholesale");

            MyobCard card = new MappingHelper(mapping, client.GetMyobCustomLists()).ConvertFromActContact(contact, MyobCardType.CustomerCard);

            Assert.Equal(2, card.Attributes.GetByName("CustomList1").Value);
        }

        [Fact]
        public void ANamesakeCardIsAddedAndTheNewOneIsFoundAgainByItsCleanedName()
        {
            int first = AddCard("T6b Namesake");
            // The embedded newline is cleaned away, so the second card gets a higher ID and the
            // same stored name, and the count of that name is 2.
            int second = AddCard("T6b\nNamesake");

            Assert.True(second > first);
            Assert.Equal(2, client.GetAllMyobCacheCustomerCards().Count(card => card.Name == "T6b Namesake"));
        }

        [Fact]
        public void CardUpdateIsFoundByItsRecordIDAndKeepsTheAddressesInPlace()
        {
            int id = AddCard("T6b Update");
            int cards = client.GetAllMyobCacheCustomerCards().Count;

            // Passing the existing ID updates in place: the card count stays the same and the name
            // changes.
            AddUpdateResult result = client.AddUpdateCard(CardFromContact("T6b Updated", "Fremantle", id), true);

            Assert.Equal(id, result.CardRecordID);
            Assert.Equal(cards, client.GetAllMyobCacheCustomerCards().Count);
            Assert.Contains(client.GetAllMyobCacheCustomerCards(), card => card.CardRecordID == id && card.Name == "T6b Updated");
            // The card has five address locations. Only the first gets the new city; the others
            // read as empty, since nulls are turned into "" here.
            Assert.Equal(new[] { "Fremantle", "", "", "", "" }, client.GetMyobCacheCardAddresses(id).OrderBy(address => address.Location).Select(address => address.City ?? "").ToArray());
        }

        [Fact]
        public void LoadExistingCardLooksInTheCardTypesOwnTable()
        {
            // The supplier card type sends the lookup to the supplier table, and the Individual
            // designation matches on last name plus first name.
            MyobCard supplier = client.LoadExistingCard(new MyobCard { CardType = MyobCardType.SupplierCard, CoLastName = "Office Supplies Co", CardRecordID = 0 });
            MyobCard individual = client.LoadExistingCard(new MyobCard { DesignationType = MyobDesignationType.Individual, CoLastName = "Citizen", FirstName = "Jane", CardRecordID = 0 });

            Assert.Equal(6, supplier.CardRecordID);
            Assert.Equal(MyobCardType.SupplierCard, supplier.CardType);
            Assert.Equal(1, individual.CardRecordID);
            Assert.Equal("Jane", individual.FirstName);
        }

        [Fact]
        public void CardImportErrorReachesTheClientAsAFault()
        {
            // An empty company name is rejected by the import, and the message reaches the client
            // as a user fault.
            var fault = Assert.Throws<FaultException<AFMFault>>(() => client.AddUpdateCard(CardFromContact("", "Perth", null), true));

            Assert.True(fault.Detail.IsUserException);
            Assert.Contains("no name", fault.Detail.Message);
        }

        /// <summary>
        /// Tax-inclusive totals are 2 × 495 = 990 and 132, which adds up to the 1122 the cached
        /// balance is expected to show. Only the first line has a job, and itemNumber lets the
        /// error test pass an unknown item.
        /// </summary>
        private static MyobSale ItemSale(int cardRecordID, MyobSaleStatus status, string itemNumber)
        {
            var sale = new MyobSale { CardRecordID = cardRecordID, SaleType = MyobSaleType.Item, SaleStatus = status, SaleDate = new DateTime(2026, 11, 3), CustomersNumber = "PO-77", Memo = "Sale; T6b", SalespersonLastName = "Seller", SalespersonFirstName = "Sam", SaleLines = new ObservableCollection<MyobSaleLine>() };
            sale.SaleLines.Add(new MyobSaleLine { ItemNumber = itemNumber, Quantity = 2, Description = "Widgets", ExTaxPrice = 450, IncTaxPrice = 495, ExTaxTotal = 900, IncTaxTotal = 990, TaxCode = "GST", GSTAmount = 90, Job = "J101" });
            sale.SaleLines.Add(new MyobSaleLine { ItemNumber = "C-200", Quantity = 1, Description = "Gadget", ExTaxPrice = 120, IncTaxPrice = 132, ExTaxTotal = 120, IncTaxTotal = 132, TaxCode = "GST", GSTAmount = 12 });
            return sale;
        }

        [Fact]
        public void InsertedSaleWithItsLinesIsReadBackAndInTheCache()
        {
            int card = AddCard("T6b Sale Customer");

            int saleID = client.InsertSale(ItemSale(card, MyobSaleStatus.Invoice, "D-100"));

            // Single works because the card was created in this test and has only this sale.
            MyobCacheSale cached = client.GetMyobCacheSales(card, true).Single();
            Assert.Equal(saleID, cached.SaleID);
            // The server assigns an eight-digit invoice number.
            Assert.Matches("^[0-9]{8}$", cached.InvoiceNumber);
            Assert.Equal("PO-77", cached.CustomerPONumber);
            Assert.Equal(new DateTime(2026, 11, 3), cached.SaleDate);
            Assert.Equal(1122, cached.OutstandingBalance, 2);
            Assert.Equal(new[] { 990.0, 132.0 }, client.GetMyobCacheSaleLines(saleID).Select(line => line.TaxInclusiveAmount).OrderByDescending(amount => amount).ToArray());
            MyobSale sale = client.GetMyobSale(saleID);
            Assert.Equal(cached.InvoiceNumber, sale.InvoiceNumber);
            Assert.Equal("Sale; T6b", sale.Memo);
            Assert.Equal(2, sale.SaleLines.Count);
        }

        [Fact]
        public void QuotesAndOrdersKeepTheirStatusAndEachReadBackIsTheNewSale()
        {
            int card = AddCard("T6b Quote Customer");

            int quote = client.InsertSale(ItemSale(card, MyobSaleStatus.Quote, "D-100"));
            int order = client.InsertSale(ItemSale(card, MyobSaleStatus.Order, "D-100"));

            // Each insert returns the new sale's ID, so the later order has the larger ID. Reading
            // each ID back shows its own status.
            Assert.True(order > quote);
            Assert.Equal(MyobSaleStatus.Quote, client.GetMyobSale(quote).SaleStatus);
            Assert.Equal(MyobSaleStatus.Order, client.GetMyobSale(order).SaleStatus);
            Assert.Equal(new[] { "OR", "Q" }, client.GetMyobCacheSales(card, false).Select(sale => sale.InvoiceStatusID).OrderBy(s => s).ToArray());
        }

        [Fact]
        public void SalesCacheUpdateOn2011ReadsTheInvoiceDateOfSalesInvoices()
        {
            int card = AddCard("T6b 2011 Customer");
            int saleID = client.InsertSale(ItemSale(card, MyobSaleStatus.Invoice, "D-100"));
            // Overwrites Date directly, so the sale's real date now lives only in InvoiceDate.
            ServerFixture.Execute(fixture.CompanyFile, "UPDATE Sales SET Date = '2000-01-01' WHERE SaleID = " + saleID);
            string driver = ConfigHelper.MyobDriver;
            // The driver is saved and restored in finally, because ConfigHelper is shared with the
            // running server.
            ConfigHelper.MyobDriver = "MYOB_AccountRight_2011";
            var connection = new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly);
            try
            {
                var sales = new SalesCache(true);
                sales.Refresh(connection);
                // Refresh fills the cache, and UpdateSales re-reads this card's sales. With the
                // 2011 driver the date must come from InvoiceDate to equal the inserted sale date.
                sales.UpdateSales(connection, card);

                Assert.Equal(new DateTime(2026, 11, 3), sales.GetSales(card, 10).Single().SaleDate);
            }
            finally
            {
                connection.Disconnect();
                ConfigHelper.MyobDriver = driver;
            }
        }

        [Fact]
        public void SaleImportErrorReachesTheClientAsAFault()
        {
            // Card 2 comes from the sample data. The unknown item number makes the import fail,
            // and the fault message names that item.
            var fault = Assert.Throws<FaultException<AFMFault>>(() => client.InsertSale(ItemSale(2, MyobSaleStatus.Invoice, "NO-SUCH-ITEM")));

            Assert.True(fault.Detail.IsUserException);
            Assert.Contains("NO-SUCH-ITEM", fault.Detail.Message);
        }
    }
}
