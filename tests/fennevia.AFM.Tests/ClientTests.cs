using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Act.Framework;
using fennevia.AFM.Client;
using fennevia.AFM.Client.AFMService;
using fennevia.AFM.Shared;
using Xunit;
using MSExcel = Microsoft.Office.Interop.Excel;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// The client's rules (004) that run without WPF: the opportunity's products as sale lines and the invoice number written back (C6)
    /// against the ACT! stand-in, the client settings (C2, C6), the paged item lists (C6-C8) and the Excel export (C10).
    /// </summary>
    [Collection("Client settings")]
    public class ClientTests
    {
        /// <summary>
        /// A fixed ID, so that the opportunity written into the database file and the lookups made
        /// by the tests are the same record.
        /// </summary>
        static readonly Guid OpportunityID = new Guid("d0000000-0000-0000-0000-0000000000aa");

        /// <summary>
        /// This constructor runs at most once per run. ClientProxyTests forces it too, so
        /// ClientConfig never writes to the real user's application data, whichever class runs
        /// first.
        /// </summary>
        static ClientTests()
        {
            // ClientConfig keeps its file under the user's application data: point that at a folder of this run
            string appData = Path.Combine(Path.GetTempPath(), "afm-client-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            // Mono takes the application data folder from XDG_CONFIG_HOME and Windows takes it
            // from APPDATA, so both are set. They must be set before ClientConfig first builds its
            // path.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
        }

        // An ACT! database with one opportunity whose product lines are stored out of their creation order.
        static ActFramework LogOnToOpportunityDatabase()
        {
            // Each call gets its own file, so an invoice number written back by one test is never
            // seen by another.
            string pad = Path.Combine(Path.GetTempPath(), "afm-client-" + Guid.NewGuid().ToString("N") + ".pad");
            // The chair (09:06) is stored before the desk (09:05), so sale lines that come out
            // desk-first prove the creation-order sort.
            File.WriteAllText(pad,
@"<ActDatabase>
  <Users><User logon=""Sales"" password="""" /></Users>
  <Fields><Field record=""Opportunity"" name=""TBL_OPPORTUNITY.INVOICE_NUMBER"" display=""Invoice Number"" type=""Character"" /></Fields>
  <Opportunities>
    <Opportunity id=""" + OpportunityID + @""" name=""Fit-out"" status=""Open"" stage="""" estimatedClose=""2026-03-31T00:00:00"" creator=""Sales"" created=""2026-01-20T09:00:00"">
      <Line id=""f0000000-0000-0000-0000-000000000002"" name=""Office chair"" itemNumber=""C-200"" price=""120"" discount=""10"" quantity=""4"" created=""2026-01-20T09:06:00"" />
      <Line id=""f0000000-0000-0000-0000-000000000001"" name=""Office desk"" itemNumber=""4-1100"" price=""450"" discount=""0"" quantity=""2"" created=""2026-01-20T09:05:00"" />
    </Opportunity>
  </Opportunities>
</ActDatabase>");
            var framework = new ActFramework();
            framework.LogOn(pad, "Sales", "");
            return framework;
        }

        // C6: MyobSaleWindow.PopulateFromOpportunity takes its lines from the opportunity's products, in the order they were added,
        // as tax-inclusive or tax-exclusive amounts; an item number that reads as a number becomes the line's account number.
        [Fact]
        public void OpportunityProductsBecomeSaleLinesInCreationOrder()
        {
            var helper = new OpportunityHelper(LogOnToOpportunityDatabase());

            List<MyobSaleLine> inclusive = helper.GetSaleLinesFromOpportunity(OpportunityID, true);
            // Desk first, although it is second in the file.
            Assert.Equal(new[] { "4-1100", "C-200" }, inclusive.Select(l => l.ItemNumber).ToArray());
            Assert.Equal(new[] { "Office desk", "Office chair" }, inclusive.Select(l => l.Description).ToArray());
            // "4-1100" gives 41100 once the dash is dropped. "C-200" does not read as a number and
            // gives 0.
            Assert.Equal(41100, inclusive[0].AccountNumber);
            Assert.Equal(0, inclusive[1].AccountNumber);
            Assert.Equal(4, inclusive[1].Quantity);
            Assert.Equal(120, inclusive[1].IncTaxPrice);
            // 120 × 4 = 480, less 10% = 432.
            Assert.Equal(432, inclusive[1].IncTaxTotal, 6);
            Assert.Equal(10, inclusive[1].Discount);
            // The tax-inclusive call fills only the IncTax amounts and leaves the ExTax ones at 0.
            Assert.Equal(0, inclusive[1].ExTaxPrice);

            List<MyobSaleLine> exclusive = helper.GetSaleLinesFromOpportunity(OpportunityID, false);
            // 450 × 2 with no discount = 900. This time the IncTax amounts stay 0.
            Assert.Equal(900, exclusive[0].ExTaxTotal);
            Assert.Equal(450, exclusive[0].ExTaxPrice);
            Assert.Equal(0, exclusive[0].IncTaxTotal);

            // An unknown opportunity gives an empty list rather than an exception.
            Assert.Empty(helper.GetSaleLinesFromOpportunity(Guid.NewGuid(), true));
        }

        // C6: after InsertSale the MYOB invoice number is written to the opportunity's "Invoice Number" field, where the chooser reads it;
        // a mapped field that cannot be read gives null rather than stopping the sale.
        [Fact]
        public void InvoiceNumberIsWrittenBackToTheOpportunity()
        {
            ActFramework framework = LogOnToOpportunityDatabase();
            var helper = new OpportunityHelper(framework);

            string field = helper.GetInvoiceNumberField();
            Assert.Equal("TBL_OPPORTUNITY.INVOICE_NUMBER", field);
            helper.SetOpportunityValue(OpportunityID, field, "00001234");

            Assert.Equal("00001234", helper.GetOpportunityValue(OpportunityID, field));
            // With the third argument false, an unknown field gives null instead of throwing.
            Assert.Null(helper.GetOpportunityValue(OpportunityID, "TBL_OPPORTUNITY.NO_SUCH_FIELD", false));
            // Assert.Throws needs the exact type, so the write must throw a plain Exception.
            Assert.Throws<Exception>(() => helper.SetOpportunityValue(Guid.NewGuid(), field, "1"));
        }

        // C2/C6: the settings file is made on first use with its defaults; the chooser's six field mappings and the last layout are kept.
        [Fact]
        public void ClientSettingsHaveDefaultsAndKeepTheChoicesMade()
        {
            // Removing the file makes the next reads see the defaults. File.Delete does not throw
            // when the file is already gone.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "fennevia software\\AFM", "fennevia.AFM.Plugin.dll.config"));
            Assert.Equal("65200", ClientConfig.ServerPort);
            Assert.Equal("I", ClientConfig.LastCreateInvoiceType);
            Assert.True(ClientConfig.OppTaxInclusive);
            Assert.Equal(61, ClientConfig.DefaultCountryCode);

            // Index 5 is the sixth mapping, kept under the one-based key OppField6SourceName.
            ClientConfig.SetOppFieldSourceName(5, "Customer PO#");
            ClientConfig.SetOppFieldDestName(5, "TBL_OPPORTUNITY.PO");
            ClientConfig.LastCreateInvoiceType = "S";
            ClientConfig.OppTaxInclusive = false;
            ClientConfig.InitCompanyMode = 7;

            Assert.Equal("Customer PO#", ClientConfig.GetConfigValue("OppField6SourceName"));
            Assert.Equal("TBL_OPPORTUNITY.PO", ClientConfig.GetOppFieldDestName(5));
            Assert.Equal("S", ClientConfig.LastCreateInvoiceType);
            Assert.False(ClientConfig.OppTaxInclusive);
            // The 7 set above is not kept as given: it reads back as 2.
            Assert.Equal(2, ClientConfig.InitCompanyMode);

            // A null clears the mapping.
            ClientConfig.SetOppFieldSourceName(5, null);
            Assert.True(string.IsNullOrEmpty(ClientConfig.GetOppFieldSourceName(5)));
        }

        // PagingHelper and ExcelHelper are internal; the client assembly carries WPF's ThemeInfo, which Mono cannot load to check friend assemblies
        static Type ClientType(string name)
        {
            // Passing true makes a renamed type fail here. Because the static field below calls
            // this, that failure surfaces as a TypeInitializationException for every test in the
            // class.
            return typeof(ClientConfig).Assembly.GetType("fennevia.AFM.Client." + name, true);
        }

        static readonly Type PagingHelper = ClientType("PagingHelper");

        /// <summary>
        /// Overloads are told apart only by how many parameters they take, so two with the same
        /// count would make Single throw.
        /// </summary>
        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        /// <summary>
        /// The namespace and name match the server's contract, so the actions the client's proxy
        /// sends are the ones this stub answers.
        /// </summary>
        [ServiceContract(Namespace = "http://tempuri.org/", Name = "IAFMService")]
        public interface IItemsService
        {
            [OperationContract]
            List<MyobCacheItem> GetMyobCacheItems(bool activeOnly, string searchText, int startingIndex, int count, out int totalCount, out int allItemsCount);
        }

        // The server's paged item operation over 7000 items.
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class ItemsService : IItemsService
        {
            /// <summary>
            /// Items I0001 to I7000: even numbers are chairs (3500 of them), odd numbers are desks.
            /// </summary>
            readonly List<MyobCacheItem> items = Enumerable.Range(1, 7000)
                .Select(i => new MyobCacheItem { ItemNumber = "I" + i.ToString("0000"), ItemName = i % 2 == 0 ? "Chair " + i : "Desk " + i }).ToList();

            public List<MyobCacheItem> GetMyobCacheItems(bool activeOnly, string searchText, int startingIndex, int count, out int totalCount, out int allItemsCount)
            {
                // A null search matches every item. Contains is case-sensitive.
                var matching = items.Where(item => searchText == null || item.ItemName.Contains(searchText)).ToList();
                totalCount = matching.Count;
                allItemsCount = items.Count;
                // Skipping past the end gives an empty page, which ends the paging.
                return matching.Skip(startingIndex).Take(count).ToList();
            }
        }

        // C6-C8: the item lists gather every page of the server's items, through the client's own connection from the settings.
        [Fact]
        public void PagingHelperGathersEveryPageOfItems()
        {
            int port = ServerFixture.FreePort();
            var host = new ServiceHost(new ItemsService());
            host.AddServiceEndpoint(typeof(IItemsService), new WSHttpBinding(SecurityMode.None), string.Format("http://localhost:{0}/AFMService", port));
            host.Open();
            try
            {
                ClientConfig.ServerName = "localhost";
                ClientConfig.ServerPort = port.ToString();
                var serviceAccess = new ServiceAccess();
                // The last slot holds an out parameter, which Invoke writes back into this array.
                object[] args = { serviceAccess, true, 0 };

                var all = (ObservableCollection<MyobCacheItem>)PagingHelper.GetMethod("GetAllItems").Invoke(null, args);
                Assert.Equal(7000, all.Count);
                // No duplicates means no page overlapped another. The last item being I7000 means
                // none was dropped at the end and the order was kept.
                Assert.Equal(7000, all.Select(item => item.ItemNumber).Distinct().Count());
                Assert.Equal("I7000", all.Last().ItemNumber);

                args = new object[] { serviceAccess, true, "Chair", 0 };
                var chairs = (ObservableCollection<MyobCacheItem>)PagingHelper.GetMethod("GetMatchingItems").Invoke(null, args);
                Assert.Equal(3500, chairs.Count);
                Assert.All(chairs, item => Assert.StartsWith("Chair", item.ItemName));
                // This is allItemsCount (every item), not the 3500 matches.
                Assert.Equal(7000, args[3]);
                serviceAccess.DisconnectFromService();
            }
            finally
            {
                // Abort shuts the host at once, without waiting for open channels.
                host.Abort();
            }
        }

        // C10: a template row copied down for each line keeps its values, and what stood below it moves down.
        [Fact]
        public void ExcelExportCopiesTheTemplateRowDown()
        {
            // The null goes inside an array. Passed alone it would be taken as the argument array
            // itself, and no constructor argument would be given.
            object excel = Activator.CreateInstance(ClientType("ExcelHelper"), new object[] { null });
            Call(excel, "SetCellValue", "A5", "line");
            // Row 5, column 2 is B5.
            Call(excel, "SetCellValue", 5, 2, 10.5);
            Call(excel, "SetCellValue", "A6", "Total");
            Call(excel, "SetCellValue", "C6", "Total note");

            // A count of 3 fills rows 5 to 7 with the template, so the old row 6 ends up at row 8.
            Call(excel, "CopyRange", "A5:B5", 3);

            // CurrentWorksheet is non-public and can only be read by reflection.
            var sheet = (MSExcel.Worksheet)excel.GetType().GetProperty("CurrentWorksheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(excel);
            Assert.Equal(new object[] { "line", "line", "line", "Total" }, new[] { 5, 6, 7, 8 }.Select(row => sheet.get_Range("A" + row, Type.Missing).Value2).ToArray());
            Assert.Equal(10.5, sheet.get_Range("B7", Type.Missing).Value2);
            Assert.Equal("Total note", sheet.get_Range("C8", Type.Missing).Value2);  // the whole row moves down
        }
    }

    /// <summary>
    /// The client's own proxy (ServiceAccess, AFMServiceClient) against the running server, as the client tab (C2-C8) calls it
    /// </summary>
    [Collection("Server")]
    public class ClientProxyTests
    {
        private readonly ServerFixture server;

        public ClientProxyTests(ServerFixture server)
        {
            this.server = server;
            // This makes sure the settings file lives in this run's folder even when this class
            // runs before ClientTests. It has no effect if the constructor already ran.
            RuntimeHelpers.RunClassConstructor(typeof(ClientTests).TypeHandle); // the client settings file in this run's folder
        }

        // C2-C8: out parameters, nested data contracts and the licence refusals arrive as the server gives them
        [Fact]
        public void ClientProxyReachesTheServerAndReceivesItsRefusals()
        {
            ClientConfig.ServerName = "localhost";
            ClientConfig.ServerPort = server.Port.ToString();
            var serviceAccess = new ServiceAccess();
            AFMServiceClient client = serviceAccess.ServiceClient;

            string message, selected;
            int resultCode, totalCount, allItemsCount;
            // An empty password gets no session, only the message.
            Assert.Null(client.Login(out message, out resultCode, "", "Admin"));
            Assert.StartsWith("No trial period has been setup for this server.", message);
            // The refusal arrives as a typed fault whose message is in Detail.
            var refusal = Assert.Throws<FaultException<AFMFault>>(() => client.GetMyobCacheCustomerCard(40, "Admin"));
            Assert.StartsWith("Your session has expired.", refusal.Detail.Message);

            Assert.Equal(new[] { "D-100" }, client.GetMyobCacheItems(out totalCount, out allItemsCount, true, "DESK", 0, 10).Select(item => item.ItemNumber));
            // One match, out of five items in all.
            Assert.Equal(new[] { 1, 5 }, new[] { totalCount, allItemsCount });
            Assert.Equal(new[] { 40 }, client.FindInvoiceNumber(out selected, "102", null, null));
            // The search text "102" finds the stored, zero-padded number, which comes back through
            // the out parameter.
            Assert.Equal("00000102", selected);
            Assert.Equal("J101 (Office fit-out)", client.GetMyobCacheSales(40, true).Single(sale => sale.SaleID == 101).Jobs.Single().JobNumberName);
            serviceAccess.DisconnectFromService();
        }
    }
}
