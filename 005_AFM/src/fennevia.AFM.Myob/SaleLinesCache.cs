/*
 * Keeps a local in-memory table of sales lines, loaded from a MYOB company file through one of two
 * queries depending on whether the connection is a 2011-format file. UpdateSaleLines runs CacheSQL
 * for one card and replaces that card's cached rows. The other public methods only read the cached
 * rows: they map them to sale-line and job objects for a sale, build a twelve-month item sales
 * chart for a card, or search line descriptions. Every public method wraps any failure in a new
 * Exception whose message names the ID or text it was called with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// The table, the Is2011Connection flag and the GetRowsUsingID lookup come from TableCache;
    /// this class adds the sales-line query and the readers over its columns.
    /// </summary>
    public class SaleLinesCache : TableCache
    {
        public SaleLinesCache(
            bool is2011Connection)
            : base(is2011Connection)
        { }
        
        
        // PROPERTIES //
        
        public override string CacheSQL
        {
            get
            {
                if (Is2011Connection)
                {
                    // 2011 files have no stored tax-inclusive line amount, so it is computed as
                    // TaxExclusiveTotal + TaxAmount and aliased to match the other query.
                    // InvoiceDate is aliased to Date for the same reason. Lines are read from the
                    // item-line table itself, so each row here has item columns.
                    return "SELECT ItemSaleInvoiceLines.SaleID, ItemSaleInvoiceLines.SaleLineID, " +
                        "ItemSaleInvoiceLines.Description, " +
                        "(ItemSaleInvoiceLines.TaxExclusiveTotal + ItemSaleInvoiceLines.TaxAmount) as TaxInclusiveAmount, " +
                        "Jobs.JobID, Jobs.JobNumber, Jobs.JobName, " + 
                        "SalesInvoices.InvoiceDate as Date, SalesInvoices.CardRecordID, SalesInvoices.InvoiceStatusID, " +
                        "ItemSaleInvoiceLines.Quantity, ItemSaleInvoiceLines.ItemID " +
                        "FROM (ItemSaleInvoiceLines " +
                        "LEFT JOIN SalesInvoices ON ItemSaleInvoiceLines.SaleID = SalesInvoices.SaleID) " +
                        "LEFT JOIN Jobs ON ItemSaleInvoiceLines.JobID = Jobs.JobID";
                }
                else
                {
                    // SaleLines is left-joined to ItemSaleLines, so lines that are not item lines
                    // still appear, with null Quantity and ItemID.
                    return
                        "SELECT SaleLines.SaleID, SaleLines.SaleLineID, " +
                        "SaleLines.Description, SaleLines.TaxInclusiveAmount, " +
                        "Jobs.JobID, Jobs.JobNumber, Jobs.JobName, " + 
                        "Sales.Date, Sales.CardRecordID, Sales.InvoiceStatusID, ItemSaleLines.Quantity, ItemSaleLines.ItemID " +
                        "FROM ((SaleLines " +
                        "LEFT JOIN Sales ON SaleLines.SaleID = Sales.SaleID) " +
                        "LEFT JOIN ItemSaleLines ON SaleLines.SaleLineID = ItemSaleLines.SaleLineID) " +
                        "LEFT JOIN Jobs ON SaleLines.JobID = Jobs.JobID";
                }
            }
        }
        
        
        // METHODS //
        
        public List<MyobCacheSaleLine> GetSaleLines(
            int saleID)
        {
            try
            {
                // Any exception from the lookup or from reading a row is caught below and rethrown
                // with the sale ID.
                List<DataRow> saleLineRows = this.GetRowsUsingID(saleID, idFieldName: "SaleID");

                List<MyobCacheSaleLine> saleLines = new List<MyobCacheSaleLine>();
                foreach (DataRow saleLineRow in saleLineRows)
                {
                    saleLines.Add(
                        this.BuildSaleLineFromRow(saleLineRow));
                }

                return saleLines;
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("Failed to retreive the sale lines for sale ID: {0}", saleID),
                    ex);
            }
        }

        /// <summary>
        /// Returns each distinct job used on a sale's lines, in the order its first line appears.
        /// </summary>
        public List<MyobCacheJob> GetJobs(
            int saleID)
        {
            try
            {
                List<DataRow> saleLineRows = this.GetRowsUsingID(saleID, idFieldName: "SaleID");

                List<MyobCacheJob> jobs = new List<MyobCacheJob>();
                foreach (DataRow saleLineRow in saleLineRows)
                {
                    MyobCacheJob job = new MyobCacheJob
                    {
                        JobID = DataHelper.RowValue<int>(saleLineRow, "JobID"),
                        JobNumber = DataHelper.RowValue<string>(saleLineRow, "JobNumber"),
                        JobName = DataHelper.RowValue<string>(saleLineRow, "JobName")
                    };

                    // Lines with a null or empty job number are skipped, so lines without a job
                    // add nothing.
                    if (!string.IsNullOrEmpty(job.JobNumber))
                    {
                        // Duplicates are found by JobID with a linear scan of the jobs already
                        // collected. For example, three lines with job 5 ("J01", "Fitout"), job 5
                        // again, and no job number give one entry, "J01 (Fitout)".
                        bool alreadyAdded = jobs.Select(existingJob => existingJob.JobID).Contains(job.JobID);
                        if (!alreadyAdded)
                        {
                            job.JobNumberName = string.Format("{0} ({1})", job.JobNumber, job.JobName);
                            jobs.Add(
                                job);
                        }
                    }
                }

                return jobs;
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("Failed to get the list of jobs for the sale ID: {0}", saleID),
                    ex);
            }

        }

        public void UpdateSaleLines(
            MyobConnection connection, int cardRecordID)
        {
            try
            {
                // The WHERE clause must name whichever table the chosen query joins in for
                // CardRecordID. The ID is an int, so only digits (and possibly a minus sign) are
                // added to the SQL.
                string saleLineSQL = string.Format(
                        CacheSQL + " WHERE {0}.CardRecordID = {1}",
                        Is2011Connection ? "SalesInvoices" : "Sales",
                        cardRecordID);
                var dataTable = connection.ExecuteSQL(saleLineSQL);
                
                // When the query returns no rows, the cache is not touched, so rows already cached
                // for this card stay as they are.
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    // The card's existing rows are looked up and deleted before the new rows are
                    // added, so the new rows are not among those deleted.
                    List<DataRow> rowsToUpdate = this.GetRowsUsingID(cardRecordID, idFieldName: "CardRecordID");
                    if (rowsToUpdate != null)
                    {
                        foreach (DataRow rowToUpdate in rowsToUpdate)
                        {
                            rowToUpdate.Delete();
                        }
                    }

                    foreach (DataRow currentSaleLine in dataTable.Rows)
                    {
                        DataRow dr = this.CacheTable.NewRow();
                        dr["SaleID"] = currentSaleLine["SaleID"];
                        dr["SaleLineID"] = currentSaleLine["SaleLineID"];
                        dr["Description"] = currentSaleLine["Description"];
                        dr["TaxInclusiveAmount"] = currentSaleLine["TaxInclusiveAmount"];
                        dr["JobID"] = currentSaleLine["JobID"];
                        dr["JobNumber"] = currentSaleLine["JobNumber"];
                        dr["JobName"] = currentSaleLine["JobName"];
                        dr["Date"] = currentSaleLine["Date"];
                        dr["CardRecordID"] = currentSaleLine["CardRecordID"];
                        dr["Quantity"] = currentSaleLine["Quantity"];
                        dr["ItemID"] = currentSaleLine["ItemID"];
                        dr["InvoiceStatusID"] = currentSaleLine["InvoiceStatusID"];
                        this.CacheTable.Rows.Add(dr);
                    }
                    // AcceptChanges removes the rows marked deleted from the table and commits the
                    // added rows, so later reads over CacheTable.Rows only see the refreshed data.
                    this.CacheTable.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("Failed to update the sale lines in the cache for card record ID: {0}", cardRecordID),
                    ex);
            }
        }
        
        /// <summary>
        /// Builds a chart of a card's sales totals per item over the current month and the eleven
        /// before it, with at most seven entries.
        /// </summary>
        public AFMChart GetItemSalesChart(
            int cardRecordID, ItemsCache itemsCache)
        {
            try
            {
                AFMChart chart = new AFMChart();
                // The window starts on the first day of the month eleven months back. Run on 15
                // March, for example, it starts on 1 April of the previous year, covering twelve
                // calendar months including the current one.
                DateTime startDate = DateTime.Today;
                startDate = new DateTime(startDate.Year, startDate.Month, 1);
                startDate = startDate.AddMonths(-11);
                // Only rows for this card with an item, an amount, a date inside the window and an
                // InvoiceStatusID other than "Q" count. Items are ranked by their summed amount,
                // and at most eight are kept. The eighth is only used to tell whether more than
                // seven items exist.
                var itemGroups = this.CacheTable.Rows.Cast<DataRow>().Where(row => 
                        row["CardRecordID"] is int &&
                        row["CardRecordID"] != DBNull.Value &&
                        (int)row["CardRecordID"] == cardRecordID &&
                        row["ItemID"] != DBNull.Value && 
                        row["TaxInclusiveAmount"] != DBNull.Value && 
                        (DateTime)row["Date"] >= startDate &&
                        (string)row["InvoiceStatusID"] != "Q")
                    .GroupBy(row => (int)row["ItemID"])
                    .OrderByDescending(itemGroup => itemGroup.Sum(row => (double)row["TaxInclusiveAmount"]))
                    .Select(itemGroup => new
                        {
                            ItemID = itemGroup.Key,
                            Total = itemGroup.Sum(row => (double)row["TaxInclusiveAmount"])
                        }).Take(8);
                double? others = null;
                // With eight or more items, the top six are shown and every other item's total
                // goes into one "Others" entry. For example, ten items give six named entries plus
                // Others holding items seven to ten. With seven or fewer items, all are shown and
                // no Others entry is made.
                if (itemGroups.Count() > 7)
                {
                    itemGroups = itemGroups.Take(6);
                    // The filter repeats the one above, with the top six item IDs excluded, so
                    // that Others holds every remaining item and not just the seventh and eighth.
                    others = this.CacheTable.Rows.Cast<DataRow>().Where(row => 
                            row["CardRecordID"] is int &&
                            row["CardRecordID"] != DBNull.Value &&
                            (int)row["CardRecordID"] == cardRecordID &&
                            row["ItemID"] != DBNull.Value && 
                            row["TaxInclusiveAmount"] != DBNull.Value && 
                            (DateTime)row["Date"] >= startDate &&
                            (string)row["InvoiceStatusID"] != "Q" &&
                            !itemGroups.Select(itemGroup => itemGroup.ItemID).Contains((int)row["ItemID"]))
                        .Select(row => (double)row["TaxInclusiveAmount"]).Sum();
                }
                else
                {
                    itemGroups = itemGroups.Take(7);
                }

                foreach (var itemGroup in itemGroups)
                {
                    // Each entry is labelled by the item number and name from the items cache, not
                    // by the raw ItemID.
                    string itemNumberName = itemsCache.GetItemNumberName(itemGroup.ItemID);
                    AFMChartItem chartItem = new AFMChartItem();
                    chartItem.Key = itemNumberName;
                    chartItem.Value = itemGroup.Total;
                    chart.ChartItems.Add(chartItem);
                }
                if (others.HasValue)
                {
                    chart.ChartItems.Add(new AFMChartItem { Key = "Others", Value = others.Value });
                }
                chart.Title = string.Format("Item Sales - {0} to {1}", startDate.ToString("MMMM yyyy"), DateTime.Today.ToString("MMMM yyyy"));
                return chart;
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("Failed to retrieve the item sales chart for card record ID: {0}", cardRecordID),
                    ex);
            }
        }

        /// <summary>
        /// Returns the CardRecordID of every cached line whose description contains the given text,
        /// ignoring case. A card appears once per matching line, so it can be listed more than
        /// once.
        /// </summary>
        public List<int> FindItemDescription(
            string itemDescription, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                // A null description throws here, inside the try, and is rethrown as the wrapped
                // exception.
                string lowerDescription = itemDescription.ToLower();
                // The date range applies only when both dates are given, and includes both ends.
                // If either date is null, dates are ignored.
                if (fromDate != null && toDate != null)
                {
                    IEnumerable<int> recordIDs =
                        from row in
                            this.CacheTable
                                .Rows
                                .Cast<DataRow>()
                                .Where(row =>
                                       row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value &&
                                       row["Description"] != null && row["Description"] != DBNull.Value &&
                                       row["Description"] is string &&
                                       (row["Description"] as string).ToLower().Contains(lowerDescription) &&
                                       row["Date"] != null && row["Date"] != DBNull.Value && row["Date"] is DateTime &&
                                       ((DateTime)row["Date"]) >=
                                       fromDate.Value && ((DateTime)row["Date"]) <= toDate.Value)
                        select (int)row["CardRecordID"];
                    return recordIDs.ToList();
                }
                else
                {
                    IEnumerable<int> recordIDs =
                        from row in
                            this.CacheTable
                                .Rows
                                .Cast<DataRow>()
                                .Where(row =>
                                       row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value &&
                                       row["Description"] != null && row["Description"] != DBNull.Value &&
                                       row["Description"] is string &&
                                       (row["Description"] as string).ToLower().Contains(lowerDescription))
                        select (int)row["CardRecordID"];
                    return recordIDs.ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("Failed to search for the item description: {0}", itemDescription),
                    ex);
            }
        }
        
        /// <summary>
        /// Maps one cached row to a sale line. ItemQuantity is read as nullable, so lines with no
        /// item keep a null quantity. ItemID and InvoiceStatusID are not copied.
        /// </summary>
        private MyobCacheSaleLine BuildSaleLineFromRow(
            DataRow saleLineRow)
        {
            MyobCacheSaleLine saleLine = new MyobCacheSaleLine
                {
                    SaleID = DataHelper.RowValue<int>(saleLineRow, "SaleID"),
                    SaleLineID = DataHelper.RowValue<int>(saleLineRow, "SaleLineID"),
                    Description = DataHelper.RowValue<string>(saleLineRow, "Description"),
                    TaxInclusiveAmount = DataHelper.RowValue<double>(saleLineRow, "TaxInclusiveAmount"),
                    JobID = DataHelper.RowValue<int>(saleLineRow, "JobID"),
                    JobNumber = DataHelper.RowValue<string>(saleLineRow, "JobNumber"),
                    JobName = DataHelper.RowValue<string>(saleLineRow, "JobName"),
                    SaleDate = DataHelper.RowValue<DateTime>(saleLineRow, "Date"),
                    CardRecordID = DataHelper.RowValue<int>(saleLineRow, "CardRecordID"),
                    ItemQuantity = DataHelper.RowValueOrNull<double>(saleLineRow, "Quantity")
                };

            return saleLine;
        }
        
        
    }
}
