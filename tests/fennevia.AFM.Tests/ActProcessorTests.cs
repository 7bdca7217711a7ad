/*
 * Builds one AFMService over a MYOB company file made from SQL inserts and runs the ACT!
 * processor's jobs against fresh copies of the sample ACT! database, an XML .pad file, then reads
 * that XML back to check fields, links, companies and status text. The admin test goes through the
 * shared server's WCF client instead. Settings in ConfigHelper that the shared server also reads
 * are swapped only around the call that needs them and restored in finally blocks. The service is
 * built on first use by any test, and companyFile is set as a side effect of that build.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;
using fennevia.AFM.Myob;
using fennevia.AFM.Server;
using fennevia.AFM.Shared;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// S15: the ACT! database jobs of the Server Administrator through a WCF client.
    /// S16-S18: the ACT! processor (contact field sync, auto-link, auto-import) on an ACT! database (copy of the stand-in's sample)
    /// and a MYOB company file made here. The timer runs these only while a user licence is valid, so the tests call the
    /// processor directly, behind that check. Then the rules they rest on: aggregates and date ranges of the mappings.
    /// </summary>
    [Collection("Server")]
    public class ActProcessorTests
    {
        /// <summary>
        /// Lazy, so StartService runs once for the whole class, on the first read of service.Value
        /// by any test.
        /// </summary>
        static readonly Lazy<AFMService> service = new Lazy<AFMService>(StartService);
        /// <summary>
        /// Null until service.Value has first been read, because StartService assigns it.
        /// </summary>
        static string companyFile;
        private readonly ServerFixture server;

        public ActProcessorTests(ServerFixture server)
        {
            this.server = server;
        }

        // The MYOB stand-in's sample (customers 1 Citizen, Jane - linked to Jane Citizen in the ACT! sample, 2 Acme Trading Pty Ltd, 3 Bright Ideas Pty Ltd;
        // suppliers 5 Jones, Peter - linked to Peter Jones, 6 Office Supplies Co; employee card 7 Seller, Sam) and: customer 20 with sales dated from today
        // (one a quote), customers 21 "Smith, Mary" and 23 Blue Sky Plumbing, suppliers 22 O'Brien's Hardware and 24 Bright Ideas Pty Ltd.
        static AFMService StartService()
        {
            // Card row template: {0} table, {1} CardRecordID, {2} name, {3} last name, {4} first
            // name, {5} IsIndividual flag; apostrophes inside values must be passed doubled, as in
            // "O''Brien''s Hardware".
            string card = "INSERT INTO {0} (CardRecordID, CardIdentification, Name, LastName, FirstName, IsIndividual, IsInactive, CurrencyID, TermsID, CreditLimit, CurrentBalance) " +
                          "VALUES ({1}, '*None', '{2}', '{3}', '{4}', '{5}', 'N', 1, 3, 0, 0);\n";
            // Sale row template for card 20 with salesperson 7: {0} is both SaleID and the invoice
            // number padded to eight digits (201 gives "00000201"), {1} the date, {2} TotalLines,
            // {3} TotalTax, {4} InvoiceStatusID, where "Q" marks the quote.
            string sale = "INSERT INTO Sales (SaleID, CardRecordID, InvoiceNumber, Date, InvoiceDate, TotalLines, TotalTax, TotalPaid, OutstandingBalance, InvoiceTypeID, InvoiceStatusID, SalesPersonID, CurrencyID) " +
                          "VALUES ({0}, 20, '{0:00000000}', '{1:yyyy-MM-dd}', '{1:yyyy-MM-dd}', {2}, {3}, 0, 0, 'I', '{4}', 7, 1);\n";
            // The chained assignment records the file path in the static field for the import
            // test.
            string file = companyFile = ServerFixture.NewCompanyFile("afm-actp-",
                String.Format(card, "Customers", 20, "Aggregate Test Pty Ltd", "Aggregate Test Pty Ltd", "", "N") + String.Format(card, "Customers", 21, "Smith, Mary", "Smith", "Mary", "Y") +
                String.Format(card, "Customers", 23, "Blue Sky Plumbing", "Blue Sky Plumbing", "", "N") + String.Format(card, "Suppliers", 22, "O''Brien''s Hardware", "O''Brien''s Hardware", "", "N") +
                String.Format(card, "Suppliers", 24, "Bright Ideas Pty Ltd", "Bright Ideas Pty Ltd", "", "N") +
                String.Format(sale, 201, DateTime.Today.AddDays(-400), 100, 10, "C") + String.Format(sale, 202, DateTime.Today.AddDays(-45), 300, 30, "O") +
                String.Format(sale, 203, DateTime.Today, 50, 5, "O") + String.Format(sale, 204, DateTime.Today, 1000, 100, "Q"));

            // the service fills its caches from this file and its timer is stopped (no later refresh); the shared server keeps its own settings
            string write = ConfigHelper.MyobWriteDatafilePath, read = ConfigHelper.MyobReadDatafilePath;
            // These must be set before the AFMService constructor runs, since it fills its caches
            // from the datafile paths.
            ConfigHelper.MyobDriver = "MYOAU1001";
            ConfigHelper.MyobWriteDatafilePath = file;
            ConfigHelper.MyobReadDatafilePath = file;
            try
            {
                // The private PollingTimer is stopped through reflection so no later refresh
                // reloads the caches after the paths are put back.
                var started = new AFMService();
                ((System.Timers.Timer)typeof(AFMService).GetField("PollingTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(started)).Stop();
                return started;
            }
            finally
            {
                // Restored even if the constructor throws, so the shared server keeps its own
                // datafile paths.
                ConfigHelper.MyobWriteDatafilePath = write;
                ConfigHelper.MyobReadDatafilePath = read;
            }
        }

        /// <summary>A copy of the stand-in's sample ACT! database (users Admin/admin and Sales/no password)</summary>
        internal static string ActDatabase()
        {
            // A new GUID in each name gives every test its own copy, so one test's edits never
            // reach another.
            string pad = Path.Combine(Path.GetTempPath(), "afm-act-" + Guid.NewGuid().ToString("N") + ".pad");
            File.Copy(Path.Combine(ServerFixture.Root, "stubs", "Act", "sample", "AFM-sample.pad"), pad);
            return pad;
        }

        static ActProcessor Processor(string pad, params ActProcessorMapping[] mappings)
        {
            // The mappings travel to Initialise as the configuration's XML; reading service.Value
            // here also forces StartService, and with it companyFile.
            var config = new ActProcessorConfig();
            config.Mapping.AddRange(mappings);
            var processor = new ActProcessor(service.Value);
            // Initialise takes the password already encrypted with AFMSecurity.Encrypt and an
            // empty second argument.
            processor.Initialise(pad, "Admin", AFMSecurity.Encrypt("admin", ""), config.GetXML());
            return processor;
        }

        static ActProcessorMapping Mapping(string table, string field, AggregateType type, ActFieldDataType destType, string destName = "MYOB Value")
        {
            // DisplayName and ActDestFieldName are both set to destName, so the returned contacts
            // can be looked up by that one name.
            return new ActProcessorMapping { IsEnabled = true, DisplayName = destName, MyobSourceTableName = table, MyobSourceFieldName = field, AggregateType = type,
                                             ActDestFieldName = destName, ActDestFieldDataType = destType };
        }

        /// <summary>The contacts of the ACT! database file, each as display name -> stored text</summary>
        internal static XElement[] Contacts(string pad, out Func<XElement, string, string> value)
        {
            XElement root = XDocument.Load(pad).Root;
            // Maps each contact field's display name to its stored name; ToDictionary throws if
            // two contact fields share a display name.
            var names = root.Element("Fields").Elements("Field").Where(f => (string)f.Attribute("record") == "Contact").ToDictionary(f => (string)f.Attribute("display"), f => (string)f.Attribute("name"));
            // The returned function gives the first matching Value text or null when the contact
            // lacks it, and throws KeyNotFoundException for a display name the database does not
            // define.
            value = (contact, display) => contact.Elements("Value").Where(v => (string)v.Attribute("field") == names[display]).Select(v => v.Value).FirstOrDefault();
            return root.Element("Contacts").Elements("Contact").ToArray();
        }

        static void AddActRecord(string pad, string collection, XElement record)
        {
            // Loads, appends and saves the whole file; the tests call this before building the
            // processor.
            XDocument doc = XDocument.Load(pad);
            doc.Root.Element(collection).Add(record);
            doc.Save(pad);
        }

        [Fact]
        public void AdminTestsTheActDatabaseListsLogonsAndFieldsAndCreatesTheMappedFields()
        {
            string pad = ActDatabase(), adminPassword = AFMSecurity.Encrypt("admin", "");
            IAFMService client = server.Client;

            client.TestCustomActConnection(pad, "Admin", adminPassword);
            // The same logon with a wrong encrypted password must come back as a fault through
            // WCF.
            Assert.ThrowsAny<FaultException>(() => client.TestCustomActConnection(pad, "Admin", AFMSecurity.Encrypt("wrong", "")));
            // Logons are listed after signing in as Sales with an empty password.
            Assert.Equal(new[] { "Admin", "Sales" }, client.GetUserLogons(pad, "Sales", ""));
            Assert.Contains("MYOB Customer Card ID", client.GetAllFields(pad, "Admin", adminPassword, false).Select(field => field.DisplayName));
            // The last argument decides whether fields such as "Edit Date" are included: left out
            // with false, listed with true.
            Assert.DoesNotContain("Edit Date", client.GetAllFields(pad, "Admin", adminPassword, false).Select(field => field.DisplayName));
            Assert.Contains("Edit Date", client.GetAllFields(pad, "Admin", adminPassword, true).Select(field => field.DisplayName));

            var config = new ActProcessorConfig();
            config.Mapping.AddRange(new[] { Mapping("Sales", "TotalInvoiced", AggregateType.Sum, ActFieldDataType.Currency, "MYOB Total Sales"),
                                            Mapping("Sales", "Date", AggregateType.Last, ActFieldDataType.DateTime, "MYOB Last Sale"),
                                            Mapping("Sales", "SalesPersonID", AggregateType.Last, ActFieldDataType.Character, "MYOB Last Sale By"),
                                            Mapping("Customers", "OnHold", AggregateType.First, ActFieldDataType.YesNo, "MYOB Customer Credit On Hold") });
            client.ValidateActFields(pad, "Admin", adminPassword, config.GetXML());
            XElement database = XDocument.Load(pad).Root;
            // Single throws unless exactly one field has the display name, so each mapped field
            // must be created once.
            Func<string, string> type = display => database.Element("Fields").Elements("Field").Where(f => (string)f.Attribute("display") == display).Select(f => (string)f.Attribute("type")).Single();
            // Expected types follow mapping order: Currency stays Currency, DateTime becomes Date,
            // Character stays Character, YesNo becomes Bool.
            Assert.Equal(new[] { "Currency", "Date", "Character", "Bool" }, config.Mapping.Select(mapping => type(mapping.ActDestFieldName)));
            // No Lock element may be left in the file after validation.
            Assert.Null(database.Element("Lock"));

            // the saved ACT! settings, read when the server (re)loads its settings
            string[] saved = { ConfigHelper.ActDatabasePADFile, ConfigHelper.ActDatabaseUsername, ConfigHelper.ActDatabasePassword };
            // Reload makes the server reread these saved settings, and TestActConnection then uses
            // them instead of explicit arguments; the finally restores the three values for the
            // other tests.
            try
            {
                ConfigHelper.ActDatabasePADFile = pad;
                ConfigHelper.ActDatabaseUsername = "Sales";
                ConfigHelper.ActDatabasePassword = "";
                server.Reload();
                client.TestActConnection();
            }
            finally
            {
                ConfigHelper.ActDatabasePADFile = saved[0];
                ConfigHelper.ActDatabaseUsername = saved[1];
                ConfigHelper.ActDatabasePassword = saved[2];
            }
        }

        [Fact]
        public void FieldSyncWritesTheMappedSalesAndCardValuesIntoTheLinkedContacts()
        {
            string pad = ActDatabase();
            ActProcessor processor = Processor(pad,
                Mapping("Sales", "TotalInvoiced", AggregateType.Sum, ActFieldDataType.Currency, "MYOB Total Sales"),
                Mapping("Sales", "TotalInvoiced", AggregateType.Last, ActFieldDataType.Currency, "MYOB Last Sale Amount"),
                Mapping("Sales", "Date", AggregateType.Last, ActFieldDataType.DateTime, "MYOB Last Sale"),
                Mapping("Sales", "TotalInvoiced", AggregateType.Max, ActFieldDataType.DateTime, "MYOB Highest Date"),
                Mapping("Sales", "SalesPersonID", AggregateType.Last, ActFieldDataType.Character, "MYOB Last Sale By"),
                Mapping("Customers", "OnHold", AggregateType.First, ActFieldDataType.YesNo, "MYOB Customer Credit On Hold"));

            // Validation runs before Start, as in the admin test where it creates the mapped
            // destination fields.
            processor.ValidateACTFields();
            processor.Start();

            Func<XElement, string, string> value;
            // Single requires exactly one contact linked to customer card 1.
            XElement jane = Contacts(pad, out value).Single(c => value(c, "MYOB Customer Card ID") == "1");
            Assert.Equal("1584", value(jane, "MYOB Total Sales"));
            Assert.Equal("330", value(jane, "MYOB Last Sale Amount"));
            Assert.Equal("2026-11-12T00:00:00", value(jane, "MYOB Last Sale"));
            Assert.Equal("2026-10-05T00:00:00", value(jane, "MYOB Highest Date"));
            Assert.Equal("Seller, Sam", value(jane, "MYOB Last Sale By"));
            Assert.Equal("False", value(jane, "MYOB Customer Credit On Hold"));
            // The status text counts the contacts that were updated out of those linked.
            Assert.Equal("Updated fields for 1 out of 1 ACT! contact(s)", processor.GetProcessorStatus().LastContactFieldSyncStatus);
        }

        static string CompanyName(string pad, XElement contact)
        {
            // Joins the contact's companyId to a company id and returns its TBL_COMPANY.NAME, or
            // null when there is no such company or name; SingleOrDefault throws on more than one.
            return XDocument.Load(pad).Root.Element("Companies").Elements("Company").Where(c => (string)c.Attribute("id") == (string)contact.Attribute("companyId"))
                            .SelectMany(c => c.Elements("Value")).Where(v => (string)v.Attribute("field") == "TBL_COMPANY.NAME").Select(v => v.Value).SingleOrDefault();
        }

        [Fact]
        public void AutoLinkMatchesCardsByCompanyAndByLastFirstAndCreatesCompanies()
        {
            string pad = ActDatabase();
            // A contact with no first name whose company name is lower case and keeps its
            // apostrophes, to be matched against supplier card 22.
            AddActRecord(pad, "Contacts", new XElement("Contact", new XAttribute("id", Guid.NewGuid()),
                new XElement("Value", new XAttribute("field", "TBL_CONTACT.LASTNAME"), "Kelly"),
                new XElement("Value", new XAttribute("field", "TBL_CONTACT.COMPANYNAME"), "o'brien's hardware")));
            ActProcessor processor = Processor(pad);

            processor.LinkMatchingCards(new ActProcessorConfiguration { AutoLinkCompanies = true, AutoLinkAddCompanies = true });

            Func<XElement, string, string> value;
            XElement[] contacts = Contacts(pad, out value);
            Func<string, XElement> byLastName = last => contacts.Single(c => value(c, "Last Name") == last);
            Assert.Equal("23", value(byLastName("Baker"), "MYOB Customer Card ID"));     // by company
            Assert.Equal("21", value(byLastName("Smith"), "MYOB Customer Card ID"));     // by "Last, First"
            Assert.Equal("22", value(byLastName("Kelly"), "MYOB Supplier Card ID"));     // apostrophes, other case
            Assert.Equal("2", value(byLastName("Jones"), "MYOB Customer Card ID"));      // linked to a supplier card, gets the customer card of its company
            Assert.Equal("Blue Sky Plumbing", CompanyName(pad, byLastName("Baker")));
            // Smith is linked by the "Last, First" card name, which sets no company.
            Assert.Null(CompanyName(pad, byLastName("Smith")));
            // Four contacts got link details and two companies were created.
            Assert.Equal("Updated 4 ACT! contact(s) with new link details. Created 2 companies(s) in ACT! during the automatic link.",
                         processor.GetProcessorStatus().LastAutoLinkStatus);
        }

        [Fact]
        public void AutoImportAddsTheUnlinkedCardsAndOnlyLinksExistingCompaniesInModeOne()
        {
            string pad = ActDatabase();
            // The company exists before the import, so it can be linked even though
            // AutoImportAddCompanies is false.
            AddActRecord(pad, "Companies", new XElement("Company", new XAttribute("id", Guid.NewGuid()),
                new XElement("Value", new XAttribute("field", "TBL_COMPANY.NAME"), "Blue Sky Plumbing")));
            ActProcessor processor = Processor(pad);

            string read = ConfigHelper.MyobReadDatafilePath;
            // companyFile is already set here because Processor read service.Value above.
            ConfigHelper.MyobReadDatafilePath = companyFile;      // the import reads each new card from MYOB itself
            try
            {
                // Field 1 stamps every imported contact with City "Imported" so they can be told
                // apart; "(None)" leaves the second field unset.
                processor.ImportNewCards(new ActProcessorConfiguration { AutoImportLinkCompanies = true, AutoImportAddCompanies = false, AutoImportSetIDStatus = true,
                                                                         AutoImportField1Name = "City", AutoImportField1Value = "Imported", AutoImportField2Name = "(None)" });
            }
            finally
            {
                ConfigHelper.MyobReadDatafilePath = read;
            }

            Func<XElement, string, string> value;
            XElement[] imported = Contacts(pad, out value).Where(c => value(c, "City") == "Imported").ToArray();
            Func<string, string, XElement> byCard = (field, id) => imported.Single(c => value(c, field) == id);
            Assert.Equal(7, imported.Length);
            Assert.Equal("Acme Trading Pty Ltd", CompanyName(pad, byCard("MYOB Customer Card ID", "2")));
            Assert.Equal("Blue Sky Plumbing", CompanyName(pad, byCard("MYOB Customer Card ID", "23")));
            Assert.Equal("Mary", value(byCard("MYOB Customer Card ID", "21"), "First Name"));
            Assert.Equal("Customer", value(byCard("MYOB Customer Card ID", "21"), "ID/Status"));
            Assert.Null(CompanyName(pad, byCard("MYOB Customer Card ID", "3")));
            // Customer 3 and supplier 24 share the name "Bright Ideas Pty Ltd", so they become one
            // contact that carries both card IDs.
            Assert.Equal("24", value(byCard("MYOB Customer Card ID", "3"), "MYOB Supplier Card ID"));
            Assert.Equal("Customer;Supplier", value(byCard("MYOB Customer Card ID", "3"), "ID/Status"));
            Assert.Equal("Supplier", value(byCard("MYOB Supplier Card ID", "22"), "ID/Status"));
            // Only two companies remain, so no company was created during the import.
            Assert.Equal(2, XDocument.Load(pad).Root.Element("Companies").Elements().Count());
            Assert.Equal("Imported 7 card(s) from MYOB to ACT! and linked 1 contact(s) to supplier card(s). Created 0 companies(s) in ACT! during the import.",
                         processor.GetProcessorStatus().LastAutoImportStatus);
        }

        /// <summary>
        /// Card 20's non-quote sales are 110 (400 days ago), 330 (45 days ago) and 55 (today), each
        /// TotalLines plus TotalTax; the 1100 quote is left out, so Sum is 110+330+55=495, Average
        /// 165, and First with a minimum of 200 skips 110 and gives 330.
        /// </summary>
        [Theory]
        [InlineData(AggregateType.Sum, AggregateDateRangeType.All, 0, 495)]
        [InlineData(AggregateType.Average, AggregateDateRangeType.All, 0, 165)]
        [InlineData(AggregateType.Min, AggregateDateRangeType.All, 0, 55)]
        [InlineData(AggregateType.Max, AggregateDateRangeType.All, 0, 330)]
        [InlineData(AggregateType.First, AggregateDateRangeType.All, 0, 110)]
        [InlineData(AggregateType.First, AggregateDateRangeType.All, 200, 330)]
        [InlineData(AggregateType.Last, AggregateDateRangeType.All, 0, 55)]
        [InlineData(AggregateType.Sum, AggregateDateRangeType.Days0To30, 0, 55)]
        [InlineData(AggregateType.Sum, AggregateDateRangeType.Days31To60, 0, 330)]
        [InlineData(AggregateType.Sum, AggregateDateRangeType.DaysOver90, 0, 110)]
        public void SalesAggregatesOverTheMappingsDateRangeLeaveOutQuotes(AggregateType type, AggregateDateRangeType range, double minValue, double expected)
        {
            ActProcessorMapping mapping = Mapping("Sales", "TotalInvoiced", type, ActFieldDataType.Currency);
            mapping.AggregateDateRangeType = range;
            mapping.UsesMinValue = minValue > 0;
            mapping.MinValue = minValue;

            // InlineData cannot hold decimals, so the expected double is cast to match the
            // returned decimal.
            Assert.Equal((decimal)expected, service.Value.Sales.GetAggregateValue(20, mapping));
        }
    }
}
