/*
 * Checks the shared rules the server's jobs depend on by building objects in memory, writing them
 * to XML or strings, and reading them back. Each test compares the reloaded result with what was
 * written, or with values worked out in the test itself. The date-range expectations are computed
 * from today's date, so they hold on any day the suite runs. The tax tests share one fixed table
 * of eight codes from TaxCodes, so each expected figure can be checked by hand against that table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using fennevia.AFM.Shared;
using MappingType = fennevia.AFM.Shared.MappingType;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// Rules in 008 that the server's jobs rest on: the settings XML (ActProcessorConfig, AFMUsers, MappingDictionary),
    /// the stored passwords (AFMSecurity), the field-sync date ranges (ActProcessorMapping.GetDateRange), tax arithmetic and row reads.
    /// </summary>
    public class SharedRulesTests
    {
        [Fact]
        public void ActProcessorConfig_XmlRoundTrip_KeepsEveryEnumNameAndSetting()
        {
            // Every value of each enum is listed, so adding an enum member automatically extends
            // the round trip without editing the test.
            var aggregates = (AggregateType[])Enum.GetValues(typeof(AggregateType));
            var ranges = (AggregateDateRangeType[])Enum.GetValues(typeof(AggregateDateRangeType));
            var offsets = (AggregateDateRangeOffset[])Enum.GetValues(typeof(AggregateDateRangeOffset));
            var dataTypes = (ActFieldDataType[])Enum.GetValues(typeof(ActFieldDataType));
            var config = new ActProcessorConfig();
            // One mapping per date-range type, so each range type is written exactly once, while
            // the other enums cycle by modulo; for i = 4 this gives IsEnabled true,
            // OnlyUpdateIfDestinationBlank false, UsesMinValue false, MinValue 50, and a financial
            // year from day 5 of month 5.
            for (int i = 0; i < ranges.Length; i++)
            {
                config.Mapping.Add(new ActProcessorMapping
                {
                    DisplayName = "Mapping " + i,
                    IsEnabled = i % 2 == 0,
                    OnlyUpdateIfDestinationBlank = i % 3 == 0,
                    MyobSourceTableName = "Sales",
                    MyobSourceFieldName = "TotalInvoiced",
                    AggregateType = aggregates[i % aggregates.Length],
                    AggregateDateRangeType = ranges[i],
                    AggregateDateRangeOffset = offsets[i % offsets.Length],
                    ActDestFieldName = "MYOB Field " + i,
                    ActDestFieldDataType = dataTypes[i % dataTypes.Length],
                    UsesMinValue = i % 2 == 1,
                    MinValue = i * 12.5,
                    FinancialYearStartDay = 1 + i,
                    FinancialYearStartMonth = 1 + i % 12
                });
            }
            // This XML is the reference: reloading and writing again must reproduce it character
            // for character.
            string xml = config.GetXML();

            ActProcessorConfig loaded;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Values such as MinValue 12.5 would read back differently if parsing followed the
            // current culture, so the German culture exposes that. The culture is restored in
            // finally so later tests see the original setting.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");     // read back on a machine that writes decimals with a comma
            try { loaded = ActProcessorConfig.LoadFromXML(xml); }
            finally { CultureInfo.CurrentCulture = culture; }

            // Three checks in turn: nothing lost or added, identical XML output, and identical
            // ToString text for each mapping in order.
            Assert.Equal(ranges.Length, loaded.Mapping.Count);
            Assert.Equal(xml, loaded.GetXML());
            Assert.Equal(config.Mapping.Select(m => m.ToString()), loaded.Mapping.Select(m => m.ToString()));
        }

        [Fact]
        public void ActProcessorConfig_LoadWithoutOptionalAttributes_UsesDefaults()
        {
            // Only the required attributes are present, so every other property must come from the
            // loader's defaults.
            const string xml = "<ActProcessorConfig><Mapping isEnabled=\"True\" displayName=\"Total\" myobSourceTableName=\"Sales\" myobSourceFieldName=\"TotalInvoiced\" "
                + "aggregateType=\"Sum\" aggregateDateRangeType=\"All\" aggregateDateRangeOffset=\"None\" actDestFieldName=\"MYOB Total Sales\" actDestFieldDataType=\"Currency\" /></ActProcessorConfig>";

            ActProcessorMapping mapping = ActProcessorConfig.LoadFromXML(xml).Mapping.Single();

            Assert.True(mapping.IsEnabled);
            Assert.False(mapping.OnlyUpdateIfDestinationBlank);
            Assert.False(mapping.UsesMinValue);
            Assert.Equal(0, mapping.MinValue);
            // With the defaults the financial year starts on day 1 of month 7, which is 1 July.
            Assert.Equal(1, mapping.FinancialYearStartDay);
            Assert.Equal(7, mapping.FinancialYearStartMonth);
            // A root with no Mapping elements yields an empty list rather than an exception.
            Assert.Empty(ActProcessorConfig.LoadFromXML("<ActProcessorConfig />").Mapping);
        }

        [Theory]
        [InlineData(AggregateDateRangeType.Month, AggregateDateRangeOffset.This, 0, 0)]
        [InlineData(AggregateDateRangeType.Month, AggregateDateRangeOffset.Last, 1, 0)]
        [InlineData(AggregateDateRangeType.Month, AggregateDateRangeOffset.Previous, 2, 0)]
        [InlineData(AggregateDateRangeType.Quarter, AggregateDateRangeOffset.This, 0, 0)]
        [InlineData(AggregateDateRangeType.Quarter, AggregateDateRangeOffset.Last, 1, 0)]
        [InlineData(AggregateDateRangeType.Quarter, AggregateDateRangeOffset.Previous, 2, 0)]
        [InlineData(AggregateDateRangeType.Year, AggregateDateRangeOffset.This, 0, 0)]
        [InlineData(AggregateDateRangeType.Year, AggregateDateRangeOffset.Last, 1, 0)]
        [InlineData(AggregateDateRangeType.Year, AggregateDateRangeOffset.Previous, 2, 0)]
        [InlineData(AggregateDateRangeType.FinancialYear, AggregateDateRangeOffset.This, 0, 1)]   // FY from 1 Jan: started this year
        [InlineData(AggregateDateRangeType.FinancialYear, AggregateDateRangeOffset.This, 0, 12)]  // FY from 31 Dec: started last year (unless today is 31 Dec)
        [InlineData(AggregateDateRangeType.FinancialYear, AggregateDateRangeOffset.Last, 1, 7)]
        [InlineData(AggregateDateRangeType.FinancialYear, AggregateDateRangeOffset.Previous, 2, 7)]
        public void GetDateRange_PeriodBuckets_CoverTheWholePeriodCountedBackByTheOffset(AggregateDateRangeType rangeType, AggregateDateRangeOffset offset, int periodsBack, int fyStartMonth)
        {
            // The expected start date is rebuilt here from the calendar, independently of
            // GetDateRange.
            DateTime today = DateTime.Today;
            int months;
            DateTime start;
            switch (rangeType)
            {
                case AggregateDateRangeType.Month: months = 1; start = new DateTime(today.Year, today.Month, 1); break;
                // Rounds the month down to the first month of its quarter: May gives (5 - 1) / 3 *
                // 3 + 1 = 4, so April.
                case AggregateDateRangeType.Quarter: months = 3; start = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1); break;
                case AggregateDateRangeType.Year: months = 12; start = new DateTime(today.Year, 1, 1); break;
                default:
                    months = 12;
                    // A financial year starting in month 12 starts on the 31st. That start lies
                    // after today unless today is 31 Dec, so it is moved back a year.
                    start = new DateTime(today.Year, fyStartMonth, fyStartMonth == 12 ? 31 : 1);
                    if (start > today) start = start.AddYears(-1);
                    break;
            }
            // Moves back a whole number of periods: Quarter with Previous goes back 2 × 3 = 6
            // months.
            start = start.AddMonths(-months * periodsBack);
            var mapping = new ActProcessorMapping { AggregateDateRangeType = rangeType, AggregateDateRangeOffset = offset, FinancialYearStartMonth = fyStartMonth, FinancialYearStartDay = fyStartMonth == 12 ? 31 : 1 };

            mapping.GetDateRange(out DateTime? startDate, out DateTime? endDate);

            Assert.Equal(start, startDate);
            // The end is the day before the next period begins, as a midnight date: a quarter from
            // 1 Apr ends 30 Jun, and a year from 31 Dec ends 30 Dec of the following year.
            Assert.Equal(start.AddMonths(months).AddDays(-1), endDate);
        }

        [Theory]
        [InlineData(AggregateDateRangeType.All, null, null)]
        [InlineData(AggregateDateRangeType.Days0To30, -30, 0)]
        [InlineData(AggregateDateRangeType.Days31To60, -60, -31)]
        [InlineData(AggregateDateRangeType.Days61To90, -90, -61)]
        [InlineData(AggregateDateRangeType.DaysOver90, null, -91)]
        public void GetDateRange_DayBuckets_RunFromStartDayToTheEndOfTheLastDay(AggregateDateRangeType rangeType, int? startDays, int? endDays)
        {
            // Day buckets count back from today. A null bound means that side is open: All has no
            // bounds, and DaysOver90 has no start.
            DateTime today = DateTime.Today;
            var mapping = new ActProcessorMapping { AggregateDateRangeType = rangeType };

            mapping.GetDateRange(out DateTime? startDate, out DateTime? endDate);

            Assert.Equal(startDays.HasValue ? today.AddDays(startDays.Value) : (DateTime?)null, startDate);
            // The end is the last second of the end day. For Days31To60 the start is midnight 60
            // days ago and the end is 23:59:59 on the day 31 days ago.
            Assert.Equal(endDays.HasValue ? today.AddDays(endDays.Value + 1).AddSeconds(-1) : (DateTime?)null, endDate);
        }

        [Fact]
        public void AFMUsers_XmlRoundTrip_KeepsEveryUserAndPermission()
        {
            // Mixes a user built with no name, users with some permissions, and a user with none,
            // so every flag is written both ways.
            var users = new AFMUsers();
            users.Users.Add(new AFMUser { HasBasic = true });
            users.Users.Add(new AFMUser("Chris Huffman") { HasBasic = true, HasCustomers = true, HasAddSales = true });
            users.Users.Add(new AFMUser("Allison Mikola") { HasBasic = true, HasSuppliers = true });
            users.Users.Add(new AFMUser("Fred Lee"));
            string xml = users.GetXML();

            AFMUsers loaded = AFMUsers.LoadFromXML(xml);

            Assert.Equal(xml, loaded.GetXML());
            Assert.True(loaded.GetUser("Chris Huffman").HasAddSales);
            // A named user with no permissions keeps HasBasic false; nothing is inherited from the
            // default user.
            Assert.False(loaded.GetUser("Fred Lee").HasBasic);
            // An unknown name falls back to the default user.
            Assert.True(loaded.GetUser("someone else").IsDefault);
        }

        [Fact]
        public void AFMUsers_LoadWithoutDefaultUser_AddsABasicDefaultUserFirst()
        {
            // One file has no users at all; the other has only a named, non-default user.
            AFMUsers empty = AFMUsers.LoadFromXML("<AFMUsers />");
            AFMUsers named = AFMUsers.LoadFromXML("<AFMUsers><AFMUser actUsername=\"Fred Lee\" isDefault=\"false\" hasBasic=\"false\" hasCustomers=\"false\" hasSuppliers=\"false\" hasAddSales=\"false\" /></AFMUsers>");

            Assert.True(empty.Users.Single().IsDefault);
            // With no named users, any name resolves to the added default user, which has HasBasic
            // set.
            Assert.True(empty.GetUser("Fred Lee").HasBasic);
            Assert.Equal(2, named.Users.Count);
            // The added default user is placed at index 0, ahead of the named user from the XML.
            Assert.True(named.Users[0].IsDefault && named.Users[0].HasBasic);
            Assert.False(named.GetUser("Fred Lee").HasBasic);
        }

        [Fact]
        public void MappingDictionary_XmlRoundTrip_KeepsEveryMappingType()
        {
            var mapping = new MappingDictionary();
            // Gives every mapping type two entries; the ActFieldName depends on whether the enum
            // name starts with "Company".
            foreach (MappingType type in Enum.GetValues(typeof(MappingType)))
            {
                mapping.Add(type, new List<MappingInfo>
                {
                    new MappingInfo { MyobFieldID = 1, MyobFieldName = "Co./Last Name", ActFieldName = type.ToString().StartsWith("Company") ? "TBL_CONTACT.COMPANYNAME" : "TBL_CONTACT.LASTNAME" },
                    new MappingInfo { MyobFieldID = 3, MyobFieldName = "Card ID", ActFieldName = "MYOB Customer Card ID", IsActMyobCardRecordIDField = true }
                });
            }
            string xml = mapping.GetXML();
            // The target already holds a key before loading. Since the key sequences must match
            // afterwards in order, LoadXML must cope with that existing entry instead of keeping
            // it alongside or rejecting it.
            var loaded = new MappingDictionary();
            loaded.Add(MappingType.CompanyFromMyob, new List<MappingInfo>());

            loaded.LoadXML(xml);

            Assert.Equal(xml, loaded.GetXML());
            Assert.Equal(mapping.Keys, loaded.Keys);
            Assert.True(loaded[MappingType.IndividualToMyob][1].IsActMyobCardRecordIDField);
            // Assert.Throws needs exactly System.Exception, not a subclass, for an unknown map
            // type.
            Assert.Throws<Exception>(() => loaded.LoadXML("<Mapping><Map type=\"Customer\" /></Mapping>"));
        }

        // MYOB and ACT! passwords are stored with Encrypt(pwd, "") and decrypted before use; the link password is
        // stored with Encrypt(pwd, "<LINK_PASSWORD_KEY>") and Login compares a new Encrypt of the typed password with it.
        [Theory]
        [InlineData("myob-pässword", "")]
        [InlineData("link password", "<LINK_PASSWORD_KEY>")]
        public void AFMSecurity_StoredPasswords_DecryptBackAndCompareEncrypted(string password, string key)
        {
            // Checks four behaviours: the stored value differs from the password, it decrypts
            // back, and encryption is repeatable. Repeatability matters because Login compares a
            // fresh Encrypt of the typed password with the stored value. The non-ASCII character
            // checks that round trip.
            string stored = AFMSecurity.Encrypt(password, key);

            Assert.NotEqual(password, stored);
            Assert.Equal(password, AFMSecurity.Decrypt(stored, key));
            Assert.Equal(stored, AFMSecurity.Encrypt(password, key));
            Assert.NotEqual(stored, AFMSecurity.Encrypt(password + "x", key));
            // Empty input encrypts to empty, and null decrypts to empty, so a blank stored
            // password stays blank.
            Assert.Equal("", AFMSecurity.Encrypt("", key));
            Assert.Equal("", AFMSecurity.Decrypt(null, key));
        }

        /// <summary>
        /// Builds a fresh table of eight codes on each call. LCT carries a 57180 threshold and THR
        /// a 50 threshold.
        /// </summary>
        private static MyobCacheTaxCodes TaxCodes()
        {
            return new MyobCacheTaxCodes(new List<MyobCacheTaxCode>
            {
                new MyobCacheTaxCode { TaxCodeID = 1, TaxCode = "GST", TaxCodeTypeID = "V", TaxPercentageRate = 10 },
                new MyobCacheTaxCode { TaxCodeID = 2, TaxCode = "FRE", TaxCodeTypeID = "V", TaxPercentageRate = 0 },
                new MyobCacheTaxCode { TaxCodeID = 3, TaxCode = "LCT", TaxCodeTypeID = "L", TaxPercentageRate = 33, TaxThreshold = 57180 },
                new MyobCacheTaxCode { TaxCodeID = 4, TaxCode = "LCG", TaxCodeTypeID = "C", TaxPercentageRate = 10 },
                new MyobCacheTaxCode { TaxCodeID = 5, TaxCode = "WEG", TaxCodeTypeID = "V", TaxPercentageRate = 14.5 },
                new MyobCacheTaxCode { TaxCodeID = 6, TaxCode = "WET", TaxCodeTypeID = "W", TaxPercentageRate = 29 },
                new MyobCacheTaxCode { TaxCodeID = 7, TaxCode = "GW", TaxCodeTypeID = "C", TaxPercentageRate = 10 },
                new MyobCacheTaxCode { TaxCodeID = 8, TaxCode = "THR", TaxCodeTypeID = "V", TaxPercentageRate = 10, TaxThreshold = 50 }
            });
        }

        /// <summary>
        /// Worked examples: GST inclusive gives 110 / 1.1 × 0.1 = 10. THR gives (150 - 50) × 10% =
        /// 10. GW combines 14.5% and 29% into 43.5%, so 143.5 / 1.435 × 0.435 = 43.5. LCT inclusive
        /// gives 100000 / 1.43 × 0.33 = 23076.923, which rounds to 23076.92. LCT exclusive gives
        /// (110000 - 57180) / 1.1 × 0.33 = 15846.
        /// </summary>
        [Theory]
        [InlineData(100, false, "GST", 10)]
        [InlineData(110, true, "GST", 10)]
        [InlineData(100, false, "FRE", 0)]
        [InlineData(150, false, "THR", 10)]          // threshold deducted first
        [InlineData(40, false, "THR", 0)]            // below the threshold
        [InlineData(110, true, "LCG", 0)]            // consolidated: no tax of its own
        [InlineData(143.5, true, "GW", 43.5)]        // consolidated: WEG + WET rates
        [InlineData(157180, true, "LCT", 23076.92)]  // (value - threshold) / (1 + GST + LCT) * LCT, rounded
        [InlineData(100000, false, "LCT", 15846)]    // tax exclusive: (value * (1 + GST) - threshold) / (1 + GST) * LCT
        public void MyobCacheTaxCodes_GetTaxValue(double value, bool taxInclusive, string taxCode, double expected)
        {
            // Compared to six decimal places, so 23076.92 only passes if the method rounds to
            // cents itself.
            Assert.Equal(expected, TaxCodes().GetTaxValue(value, taxInclusive, taxCode), 6);
        }

        [Fact]
        public void MyobCacheTaxCodes_LcgSplitAndInclusiveValues()
        {
            MyobCacheTaxCodes codes = TaxCodes();

            // Splits an inclusive LCG amount into its LCT part and the GST on the rest: (157180 -
            // 23076.92) / 11 ≈ 12191.19.
            Dictionary<string, double> lcg = codes.GetLCGTaxValues(157180);

            Assert.Equal(23076.92, lcg["LCT"], 6);
            Assert.Equal((157180 - 23076.92) / 11, lcg["GST"], 6);
            Assert.Equal(110, codes.GetTaxInclusiveValue(100, false, "GST"), 6);
            // The overload taking tax code ID 1 gives the same result as the code string "GST".
            Assert.Equal(110, codes.GetTaxInclusiveValue(100, false, 1), 6);
            // An amount already marked tax-inclusive comes back unchanged.
            Assert.Equal(100, codes.GetTaxInclusiveValue(100, true, "GST"), 6);
            Assert.Equal(100, codes.GetTaxInclusiveValue(100, false, "FRE"), 6);
            // An unknown tax code throws System.Exception rather than returning zero.
            Assert.Throws<Exception>(() => codes.GetTaxValue(100, false, "XYZ"));
        }

        [Fact]
        public void DataHelper_RowValues_MapNullToDefaultOrNull()
        {
            var table = new DataTable();
            table.Columns.Add("CardRecordID", typeof(int));
            table.Columns.Add("Quantity", typeof(double));
            // The first row holds DBNull in both columns; the second holds real values.
            DataRow empty = table.Rows.Add(DBNull.Value, DBNull.Value);
            DataRow full = table.Rows.Add(42, 2.5);

            // RowValue maps DBNull to the type's default, 0 for int, while RowValueOrNull maps it
            // to null.
            Assert.Equal(0, DataHelper.RowValue<int>(empty, "CardRecordID"));
            Assert.Null(DataHelper.RowValueOrNull<double>(empty, "Quantity"));
            Assert.Equal(42, DataHelper.RowValue<int>(full, "CardRecordID"));
            Assert.Equal(2.5, DataHelper.RowValueOrNull<double>(full, "Quantity"));
        }
    }
}
