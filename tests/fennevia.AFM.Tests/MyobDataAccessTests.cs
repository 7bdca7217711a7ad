using System;
using System.Data;
using System.IO;
using System.Linq;
using fennevia.AFM.Myob;
using fennevia.AFM.Shared;
using Xunit;

namespace fennevia.AFM.Tests
{
    /// <summary>
    /// The MYOB data access (005) that the server's jobs rest on, straight on the fixture's company file: the connection,
    /// the reader the caches fill from, the aggregates of a card and the tax cache.
    /// </summary>
    [Collection("Server")]
    public class MyobDataAccessTests
    {
        private readonly ServerFixture server;

        public MyobDataAccessTests(ServerFixture server)
        {
            this.server = server;
        }

        private static MyobConnection Connection(string companyFile)
        {
            // Read-only, on the company file that every test in the "Server" collection shares.
            return new MyobConnection(MyobIdentifyMode.IdentifyByCardID, MyobAccessType.ReadOnly) { Driver = "MYOAU1001", ReadDatafilePath = companyFile };
        }

        // S3: a company file that could not be opened is opened once it is there; a connection handed to the command stays its caller's
        [Fact]
        public void FailedOpenIsNotKeptAndAGivenConnectionStaysOpen()
        {
            // A path that does not exist yet, so the first Connect fails.
            string file = Path.Combine(Path.GetTempPath(), "afm-later-" + Guid.NewGuid().ToString("N") + ".myo");
            MyobConnection connection = Connection(file);
            // Only failure matters here, not the exception type.
            Assert.ThrowsAny<Exception>(() => connection.Connect());
            File.Copy(server.CompanyFile, file);
            try
            {
                // The same object now connects, so the failed attempt left nothing behind that
                // blocks it.
                connection.Connect();

                Assert.Equal("Clearwater Office Supplies Pty Ltd", new MyobCommand().GetDatafileDetails(connection).CompanyName);
                // The command left the connection open, so a second Connect is refused.
                Assert.Equal("A connection is already open to MYOB", Assert.Throws<Exception>(() => connection.Connect()).Message);
                // The connection is closed before the copy is deleted.
                connection.Disconnect();
            }
            finally
            {
                File.Delete(file);
            }
        }

        // S4: the caches read through the reader, which keeps columns of the same name apart
        [Fact]
        public void ReaderNumbersColumnsOfTheSameName()
        {
            MyobConnection connection = Connection(server.CompanyFile);

            var table = connection.ExecuteSQLViaReader("SELECT Name, Name, CardRecordID FROM Customers WHERE CardRecordID = 40");
            connection.Disconnect();

            // The repeated column becomes Name1: numbering starts at 1 for the second occurrence.
            Assert.Equal(new[] { "Name", "Name1", "CardRecordID" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            Assert.Equal("Chart Test Pty Ltd", table.Rows[0]["Name1"]);
        }

        // MyobCommand's aggregates: a card's first sale is its oldest and its last the newest; an aggregate over no sales is no value
        [Theory]
        [InlineData(AggregateType.First, 40, 70.0)]
        [InlineData(AggregateType.Last, 40, 30.0)]
        [InlineData(AggregateType.Sum, 41, null)]
        public void AggregateOfACardsSales(AggregateType type, int cardRecordID, double? expected)
        {
            var mapping = new ActProcessorMapping { MyobSourceTableName = "Sales", MyobSourceFieldName = "TotalLines", AggregateType = type,
                                                    AggregateDateRangeType = AggregateDateRangeType.All, ActDestFieldDataType = ActFieldDataType.Currency };
            MyobConnection connection = Connection(server.CompanyFile);

            object value = new MyobCommand().GetAggregateValue(connection, mapping, cardRecordID);
            connection.Disconnect();

            // A Currency aggregate comes back as decimal. Attribute arguments cannot be decimal,
            // so the expected value is passed as double and converted here.
            Assert.Equal(expected.HasValue ? (object)(decimal)expected.Value : null, value);
        }

        // S8: luxury car tax (33% above 76,950 with GST in the sample) on a tax exclusive amount and on the same sale tax inclusive
        [Fact]
        public void TaxCacheTakesLuxuryCarTaxOnATaxExclusiveAmount()
        {
            var taxCodes = new TaxCodesCache(false);
            MyobConnection connection = Connection(server.CompanyFile);
            taxCodes.Refresh(connection);
            connection.Disconnect();

            // (100000 × 1.1 − 76950) × 0.33 / 1.1 = 33050 × 0.33 / 1.1 = 9915.
            Assert.Equal(9915, taxCodes.GetTaxValue(100000, false, "LCT"), 6);
            // The inclusive amount is 110000 + 9915 = 119915. Taking out both GST and the tax
            // itself must give the same 9915.
            Assert.Equal(9915, taxCodes.GetTaxValue(100000 * 1.1 + 9915, true, "LCT"), 6);
        }
    }
}
