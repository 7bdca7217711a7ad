/*
 * Caches purchase lines joined with their purchase header and job, and answers queries over that
 * cached table in memory. CacheSQL picks one of two schemas by Is2011Connection, and both queries
 * expose the same column names, including Date, so the methods below read columns by name either
 * way. GetPurchaseLines maps one purchase's lines to objects, GetItemPurchasesChart totals a
 * card's item purchases per item, and FindItemDescription returns card record IDs of lines whose
 * description contains a term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fennevia.AFM.Shared;
using System.Data;

namespace fennevia.AFM.Myob
{
    public class PurchaseLinesCache : TableCache
    {
        public PurchaseLinesCache(bool is2011Connection)
            : base(is2011Connection)
        {

        }

        public override string CacheSQL
        {
            get
            {
                // The left joins keep a line even when its header or job is missing, leaving those
                // columns DBNull. Here Quantity and ItemID come from the invoice line table
                // itself. In the other query they come from a left join to ItemPurchaseLines, so
                // lines without an item record get DBNull there.
                if (Is2011Connection)
                    return "SELECT ItemPurchaseInvoiceLines.PurchaseID, ItemPurchaseInvoiceLines.PurchaseLineID, ItemPurchaseInvoiceLines.Description, ItemPurchaseInvoiceLines.TaxInclusiveAmount, Jobs.JobID, Jobs.JobNumber, Jobs.JobName, PurchaseBills.PurchaseDate as Date, PurchaseBills.CardRecordID, PurchaseBills.PurchaseStatusID, ItemPurchaseInvoiceLines.Quantity, ItemPurchaseInvoiceLines.ItemID FROM (ItemPurchaseInvoiceLines LEFT JOIN PurchaseBills ON ItemPurchaseInvoiceLines.PurchaseID = PurchaseBills.PurchaseID) LEFT JOIN Jobs ON ItemPurchaseInvoiceLines.JobID = Jobs.JobID";
                else
                    return "SELECT PurchaseLines.PurchaseID, PurchaseLines.PurchaseLineID, PurchaseLines.Description, PurchaseLines.TaxInclusiveAmount, Jobs.JobID, Jobs.JobNumber, Jobs.JobName, Purchases.Date, Purchases.CardRecordID, Purchases.PurchaseStatusID, ItemPurchaseLines.Quantity, ItemPurchaseLines.ItemID FROM ((PurchaseLines LEFT JOIN Purchases ON PurchaseLines.PurchaseID = Purchases.PurchaseID) LEFT JOIN ItemPurchaseLines ON PurchaseLines.PurchaseLineID = ItemPurchaseLines.PurchaseLineID) LEFT JOIN Jobs ON PurchaseLines.JobID = Jobs.JobID";
            }
        }

        /// <summary>
        /// Uses the inherited GetRowsUsingID to pick rows whose PurchaseID column equals
        /// purchaseID, then maps each one. No match gives an empty list, and any failure is
        /// rethrown with the ID in the message.
        /// </summary>
        public List<MyobCachePurchaseLine> GetPurchaseLines(int purchaseID)
        {
            try
            {
                List<DataRow> purchaseLineRows = GetRowsUsingID(purchaseID, "PurchaseID");

                List<MyobCachePurchaseLine> linesList = new List<MyobCachePurchaseLine>();
                foreach (DataRow purchaseLineRow in purchaseLineRows)
                {
                    linesList.Add(BuildPurchaseLineFromRow(purchaseLineRow));
                }
                return linesList;
            }
            catch (Exception error)
            {
                throw new Exception(string.Format("Failed to retreive the purchase lines for purchase ID: {0}", purchaseID), error);
            }
        }

        public AFMChart GetItemPurchasesChart(int cardRecordID, ItemsCache itemsCache)
        {
            /// 
            /// Get the item purchase totals of the last 12 months, starting from the beginning of the month eleven months ago
            /// 
            try
            {
                AFMChart chart = new AFMChart();

                DateTime endDate = DateTime.Today;
                // The window starts on the first day of the month eleven months before the current
                // one, with no upper bound. For example, any day in month 3 gives a start on the
                // first of month 4 of the previous year, so the current partial month plus eleven
                // full ones count.
                DateTime startDate = new DateTime(endDate.Year, endDate.Month, 1).AddMonths(-11);

                // A row counts only when CardRecordID is an int equal to cardRecordID, ItemID and
                // TaxInclusiveAmount are set, Date is on or after the start, and PurchaseStatusID
                // is not "Q". Rows are grouped by ItemID, ordered by total descending, and at most
                // eight groups are kept. The int and double casts need the columns to hold exactly
                // those types.
                var itemGroups = CacheTable.Rows
                                        .Cast<DataRow>()
                                        .Where(row => row["CardRecordID"] is int
                                                      && row["CardRecordID"] != DBNull.Value
                                                      && (int)row["CardRecordID"] == cardRecordID
                                                      && row["ItemID"] != DBNull.Value
                                                      && row["TaxInclusiveAmount"] != DBNull.Value
                                                      && (DateTime)row["Date"] >= startDate
                                                      && (string)row["PurchaseStatusID"] != "Q")
                                        .GroupBy(row => (int)row["ItemID"])
                                        .OrderByDescending(itemGroup => itemGroup.Sum(row => (double)row["TaxInclusiveAmount"]))
                                        .Select(itemGroup => new
                                        {
                                            ItemID = itemGroup.Key,
                                            Total = itemGroup.Sum(row => (double)row["TaxInclusiveAmount"])
                                        }).Take(8);

                double? otherTotal = null;

                // Taking eight shows whether more than seven items exist. With eight, the top six
                // are kept and all other qualifying rows are summed as Others, so the chart shows
                // at most seven slices; ten items give six named slices plus Others covering items
                // seven to ten. With seven or fewer, all are shown and otherTotal stays null.
                if (itemGroups.Count() > 7)
                {
                    // itemGroups is a deferred query, so Count, the exclusion check below and the
                    // foreach each evaluate the filter and grouping again over CacheTable.
                    itemGroups = itemGroups.Take(6);

                    // Get the rows that are not any of the top items
                    otherTotal = CacheTable.Rows
                                        .Cast<DataRow>()
                                        .Where(row => row["CardRecordID"] is int
                                                      && row["CardRecordID"] != DBNull.Value
                                                      && (int)row["CardRecordID"] == cardRecordID
                                                      && row["ItemID"] != DBNull.Value
                                                      && row["TaxInclusiveAmount"] != DBNull.Value
                                                      && (DateTime)row["Date"] >= startDate
                                                      && (string)row["PurchaseStatusID"] != "Q"
                                                      && !itemGroups.Select(itemGroup => itemGroup.ItemID).Contains((int)row["ItemID"])
                                                   ).Sum(row => (double)row["TaxInclusiveAmount"]);
                }
                else
                {
                    itemGroups = itemGroups.Take(7);
                }

                foreach (var itemGroup in itemGroups)
                {
                    // Each slice is labelled with the item's number and name from the supplied
                    // ItemsCache and valued at the group's tax-inclusive total.
                    string itemNumberName = itemsCache.GetItemNumberName(itemGroup.ItemID);

                    AFMChartItem chartItem = new AFMChartItem();
                    chartItem.Key = itemNumberName;
                    chartItem.Value = itemGroup.Total;

                    chart.ChartItems.Add(chartItem);
                }

                if (otherTotal != null)
                {
                    chart.ChartItems.Add(new AFMChartItem() { Key = "Others", Value = otherTotal.Value });
                }


                // The title names the start and current months as full month name and year.
                chart.Title = string.Format("Item Purchases - {0} to {1}", startDate.ToString("MMMM yyyy"), endDate.ToString("MMMM yyyy"));

                return chart;
            }
            catch (Exception error)
            {
                throw new Exception(string.Format("Failed to retrieve the item sales chart for card record ID: {0}", cardRecordID), error);
            }
        }

        /// <summary>
        /// Matches descriptions as case-insensitive substrings by lower-casing both sides. The date
        /// range, inclusive at both ends, applies only when both fromDate and toDate are given;
        /// otherwise there is no date filter. One ID is returned per matching line, so a card
        /// repeats once for each matching line. An empty term matches every line with a text
        /// description, and a null term fails at ToLower and is rethrown wrapped.
        /// </summary>
        public List<int> FindItemDescription(string itemDescription, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                string lowerDescription = itemDescription.ToLower();

                if (fromDate.HasValue && toDate.HasValue)
                {
                    IEnumerable<int> cardRecordIDs = CacheTable.Rows
                                                      .Cast<DataRow>()
                                                      .Where(row => row["CardRecordID"] != null
                                                                    && row["CardRecordID"] != DBNull.Value
                                                                    && row["Description"] != null
                                                                    && row["Description"] != DBNull.Value
                                                                    && row["Description"] is string
                                                                    && ((string)row["Description"]).ToLower().Contains(lowerDescription)
                                                                    && row["Date"] != null
                                                                    && row["Date"] != DBNull.Value
                                                                    && row["Date"] is DateTime
                                                                    && (DateTime)row["Date"] >= fromDate.Value
                                                                    && (DateTime)row["Date"] <= toDate.Value)
                                                      .Select(row => (int)row["CardRecordID"]);

                    return cardRecordIDs.ToList();
                }
                else
                {
                    IEnumerable<int> cardRecordIDs = CacheTable.Rows
                                                      .Cast<DataRow>()
                                                      .Where(row => row["CardRecordID"] != null
                                                                    && row["CardRecordID"] != DBNull.Value
                                                                    && row["Description"] != null
                                                                    && row["Description"] != DBNull.Value
                                                                    && row["Description"] is string
                                                                    && ((string)row["Description"]).ToLower().Contains(lowerDescription))
                                                      .Select(row => (int)row["CardRecordID"]);

                    return cardRecordIDs.ToList();
                }

            }
            catch (Exception error)
            {

                throw new Exception(string.Format("Failed to search for the item description: {0}", itemDescription), error);
            }
        }

        /// <summary>
        /// Maps one cached row by column name. Quantity is read through RowValueOrNull into the
        /// nullable ItemQuantity, since it can be DBNull for lines the left join to item lines did
        /// not match.
        /// </summary>
        private MyobCachePurchaseLine BuildPurchaseLineFromRow(DataRow purchaseLineRow)
        {
            return new MyobCachePurchaseLine()
            {
                PurchaseID = DataHelper.RowValue<int>(purchaseLineRow, "PurchaseID"),
                PurchaseLineID = DataHelper.RowValue<int>(purchaseLineRow, "PurchaseLineID"),
                Description = DataHelper.RowValue<string>(purchaseLineRow, "Description"),
                TaxInclusiveAmount = DataHelper.RowValue<double>(purchaseLineRow, "TaxInclusiveAmount"),
                JobID = DataHelper.RowValue<int>(purchaseLineRow, "JobID"),
                JobNumber = DataHelper.RowValue<string>(purchaseLineRow, "JobNumber"),
                JobName = DataHelper.RowValue<string>(purchaseLineRow, "JobName"),
                PurchaseDate = DataHelper.RowValue<DateTime>(purchaseLineRow, "Date"),
                CardRecordID = DataHelper.RowValue<int>(purchaseLineRow, "CardRecordID"),
                ItemQuantity = DataHelper.RowValueOrNull<double>(purchaseLineRow, "Quantity")
            };
        }
    }
}
