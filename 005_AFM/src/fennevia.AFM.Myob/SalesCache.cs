/*
 * Keeps MYOB sale and invoice rows in an in-memory DataTable inherited from TableCache and answers
 * per-card questions from it without further database calls. CacheSQL returns the whole-table
 * query, and UpdateSales swaps one card's cached rows for fresh rows read through a
 * MyobConnection. Both read the same columns, with the date aliased as Date and TotalInvoiced
 * computed, so every query method here can filter CacheTable by CardRecordID and Date whichever
 * schema variant Is2011Connection selects. GetSales turns rows into MyobCacheSale objects;
 * GetAggregateValue, GetInvoiceChart and the Find methods reduce rows to values, chart points or
 * card IDs. Every public method rethrows failures wrapped in an Exception that names the card or
 * search value and keeps the original as the inner exception.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// Cache of sale rows keyed by CardRecordID; the column set built by CacheSQL and UpdateSales
    /// is what all the queries below index by name.
    /// </summary>
    public class SalesCache : TableCache
    {
        /// <summary>
        /// The flag goes to the base class and is read back as Is2011Connection to pick between the
        /// SalesInvoices/InvoiceDate and Sales/Date schemas.
        /// </summary>
        public SalesCache(bool is2011Connection) : base(is2011Connection)
        {
        }

        /// <summary>
        /// Both variants return identical column names, with the date column aliased to Date and
        /// TotalInvoiced computed as TotalLines+TotalTax, so no other code in this class needs to
        /// know which schema is in use; rows come back grouped by card, newest first.
        /// </summary>
        public override string CacheSQL
        {
            get
            {
                if (Is2011Connection)
                {
                    return "SELECT CardRecordID, SaleID, InvoiceDate as Date, InvoiceNumber, CustomerPONumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, (TotalLines+TotalTax) as TotalInvoiced, InvoiceStatusID, SalesPersonID, CurrencyID FROM SalesInvoices ORDER BY CardRecordID, InvoiceDate DESC";
                }
                else
                {
                    return "SELECT CardRecordID, SaleID, Date, InvoiceNumber, CustomerPONumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, (TotalLines+TotalTax) as TotalInvoiced, InvoiceStatusID, SalesPersonID, CurrencyID FROM Sales ORDER BY CardRecordID, Date DESC";
                }
            }
        }

        /// <summary>
        /// Returns up to maximumSales sales for one card, newest first; rows with a null Date are
        /// left out, and a maximumSales of zero or less gives an empty list.
        /// </summary>
        public List<AFM.Shared.MyobCacheSale> GetSales(int cardRecordID, int maximumSales)
        {
            try
            {
                // The "is int" test comes before the cast, so rows whose CardRecordID is DBNull or
                // of another boxed type are skipped instead of throwing an InvalidCastException.
                IEnumerable<DataRow> sales = from row in CacheTable.Rows.Cast<DataRow>() where (row["CardRecordID"] != DBNull.Value) && (row["CardRecordID"] is int) && ((int)row["CardRecordID"] == cardRecordID) && row["Date"] != DBNull.Value orderby row["Date"] descending select row;
                // Take is deferred, so the filter and sort run during the foreach below; for
                // example 30 matching rows with maximumSales 10 yield the 10 most recent.
                sales = sales.Take(maximumSales);
                List<AFM.Shared.MyobCacheSale> cachedSales = new List<AFM.Shared.MyobCacheSale>();
                foreach (DataRow saleRow in sales)
                {
                    cachedSales.Add(BuildSaleFromRow(saleRow));
                }

                return cachedSales;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get the sales for the MYOB card with the card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Same as the simpler overload, then fills each sale's Jobs with one
        /// SaleLinesCache.GetJobs lookup per SaleID; a failure in the inner overload arrives
        /// wrapped twice.
        /// </summary>
        public List<AFM.Shared.MyobCacheSale> GetSales(int cardRecordID, SaleLinesCache saleLinesCache, int maximumSales)
        {
            try
            {
                List<AFM.Shared.MyobCacheSale> sales = GetSales(cardRecordID, maximumSales);
                foreach (AFM.Shared.MyobCacheSale sale in sales)
                {
                    sale.Jobs = saleLinesCache.GetJobs(sale.SaleID);
                }
                return sales;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get the sales with job details for the MYOB card with the card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Reloads one card's sales from the database and replaces that card's cached rows so later
        /// queries see current values.
        /// </summary>
        public void UpdateSales(MyobConnection connection, int cardRecordID)
        {
            try
            {
                // cardRecordID is an int, so it is formatted straight into the WHERE clause;
                // placeholders {1} and {2} follow the same Is2011Connection choice as CacheSQL so
                // the copied column names match the cache schema.
                string sql = string.Format("SELECT CardRecordID, SaleID, {1} as Date, InvoiceNumber, CustomerPONumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, (TotalLines+TotalTax) as TotalInvoiced, InvoiceStatusID, SalesPersonID, CurrencyID FROM {2} WHERE CardRecordID = {0}", cardRecordID, Is2011Connection ? "InvoiceDate" : "Date", Is2011Connection ? "SalesInvoices" : "Sales");
                DataTable dataTable = connection.ExecuteSQL(sql);
                // When the query returns no rows the card's existing cached rows are kept as they
                // are, since deletion only happens inside this block.
                if ((dataTable != null) && (dataTable.Rows != null) && (dataTable.Rows.Count > 0))
                {
                    // Existing rows for the card are deleted before the new ones are added, so
                    // reloading does not duplicate sales.
                    List<DataRow> rows = GetRowsUsingID(cardRecordID, "CardRecordID");
                    if (rows != null)
                    {
                        foreach (DataRow r in rows)
                        {
                            // Delete only marks a row unless it is still in the Added state; the
                            // marked rows leave the table at AcceptChanges below.
                            r.Delete();
                        }
                    }
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // NewRow takes the cache table's schema, so every column copied below must
                        // exist there or the indexer throws.
                        DataRow dr = CacheTable.NewRow();
                        dr["CardRecordID"] = row["CardRecordID"];
                        dr["SaleID"] = row["SaleID"];
                        dr["Date"] = row["Date"];
                        dr["InvoiceNumber"] = row["InvoiceNumber"];
                        dr["CustomerPONumber"] = row["CustomerPONumber"];
                        dr["TotalPaid"] = row["TotalPaid"];
                        dr["OutstandingBalance"] = row["OutstandingBalance"];
                        dr["TotalLines"] = row["TotalLines"];
                        dr["TotalTax"] = row["TotalTax"];
                        dr["TotalInvoiced"] = row["TotalInvoiced"];
                        dr["InvoiceStatusID"] = row["InvoiceStatusID"];
                        dr["SalesPersonID"] = row["SalesPersonID"];
                        dr["CurrencyID"] = row["CurrencyID"];
                        CacheTable.Rows.Add(dr);
                    }
                    // Commits the deletes and inserts; without it deleted rows would stay in Rows,
                    // and reading their fields in the LINQ queries would throw
                    // DeletedRowInaccessibleException.
                    CacheTable.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to update the sales in the cache for card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Reduces one card's invoices to a single value according to the mapping's AggregateType
        /// and source field, then converts that value to the Act destination field type.
        /// </summary>
        public object GetAggregateValue(int cardRecordID, ActProcessorMapping mapping)
        {
            try
            {
                List<DataRow> invoices;

                DateTime? startDate = null;
                DateTime? endDate = null;
                // Either bound may be missing; the four branches below cover none, both, start
                // only and end only, and the bounds they apply are inclusive.
                mapping.GetDateRange(out startDate, out endDate);

                //get correct range of data to process
                if (!startDate.HasValue && !endDate.HasValue)
                {
                    // Every branch leaves out rows with InvoiceStatusID "Q", so those invoices
                    // never count toward any aggregate.
                    invoices = (from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] is int) && (row["CardRecordID"] != DBNull.Value) && ((int)row["CardRecordID"] == cardRecordID) && ((string)row["InvoiceStatusID"] != "Q")) select row).ToList();
                }
                else if (startDate.HasValue && endDate.HasValue)
                {
                    invoices = (from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] is int) && (row["CardRecordID"] != DBNull.Value) && ((int)row["CardRecordID"] == cardRecordID) && ((string)row["InvoiceStatusID"] != "Q") && ((DateTime)row["Date"] >= startDate.Value) && ((DateTime)row["Date"] <= endDate.Value)) select row).ToList();
                }
                else if (startDate.HasValue && !endDate.HasValue)
                {
                    invoices = (from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] is int) && (row["CardRecordID"] != DBNull.Value) && ((int)row["CardRecordID"] == cardRecordID) && ((string)row["InvoiceStatusID"] != "Q") && ((DateTime)row["Date"] >= startDate.Value)) select row).ToList();
                }
                else
                {
                    invoices = (from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] is int) && (row["CardRecordID"] != DBNull.Value) && ((int)row["CardRecordID"] == cardRecordID) && ((string)row["InvoiceStatusID"] != "Q") && ((DateTime)row["Date"] <= endDate.Value)) select row).ToList();
                }

                object returnValue = null;
                if ((mapping.AggregateType == AggregateType.Sum) || (mapping.AggregateType == AggregateType.Average))
                {
                    // Sum and Average unbox the source field as double, so the column must hold
                    // doubles; for example totals 100, 200 and 300 give Sum 600 and Average 200.
                    double total = invoices.Select(sale => (double)sale[mapping.MyobSourceFieldName]).Sum();
                    if (mapping.AggregateType == AggregateType.Sum)
                    {
                        returnValue = total;
                    }
                    else
                    {
                        // An empty invoice list gives an average of 0 (a boxed int) instead of
                        // dividing by zero.
                        if (invoices.Count > 0)
                            returnValue = total / invoices.Count;
                        else
                            returnValue = 0;
                    }
                }
                else if (mapping.AggregateType == AggregateType.Min)
                {
                    // Min compares the boxed values with the default comparer; on an empty list it
                    // returns null, which the conversion below turns into null or an empty string.
                    returnValue = invoices.Select(sale => sale[mapping.MyobSourceFieldName]).Min();
                }
                else if (mapping.AggregateType == AggregateType.Max)
                {
                    if ((mapping.ActDestFieldDataType == ActFieldDataType.Date) || (mapping.ActDestFieldDataType == ActFieldDataType.DateTime))
                    {
                        // For a date destination, Max picks the invoice with the largest source
                        // field value and returns that invoice's Date instead of the field value.
                        returnValue = invoices.OrderByDescending(sale => sale[mapping.MyobSourceFieldName]).Select(sale => sale["Date"]).FirstOrDefault();
                    }
                    else
                    {
                        returnValue = invoices.Select(sale => sale[mapping.MyobSourceFieldName]).Max();
                    }
                }
                else if (mapping.AggregateType == AggregateType.First)
                {
                    //get the value of the earliest invoice - filtering on min amount if required
                    if (mapping.UsesMinValue && (mapping.MinValue > 0))
                    {
                        // With a positive MinValue, invoices whose TotalInvoiced is below it are
                        // skipped; for example MinValue 50 with a January invoice of 30 and a
                        // March invoice of 80 takes the March value.
                        returnValue = invoices.Where(sale => (double)sale["TotalInvoiced"] >= mapping.MinValue).OrderBy(sale => sale["Date"]).Select(sale => sale[mapping.MyobSourceFieldName]).FirstOrDefault();
                    }
                    else
                    {
                        returnValue = invoices.OrderBy(sale => sale["Date"]).Select(sale => sale[mapping.MyobSourceFieldName]).FirstOrDefault();
                    }
                }
                else if (mapping.AggregateType == AggregateType.Last)
                {
                    // Last takes the newest invoice by Date; FirstOrDefault gives null when no
                    // invoice matched.
                    returnValue = invoices.OrderByDescending(sale => sale["Date"]).Select(sale => sale[mapping.MyobSourceFieldName]).FirstOrDefault();
                }
                else
                {
                    // Any other AggregateType returns a boxed int 0 and bypasses the type
                    // conversion below.
                    return 0;
                }

                // A null result becomes an empty string here, which is what the Character and
                // default cases return.
                string sValue = "";
                if (returnValue != null)
                {
                    sValue = returnValue.ToString();
                }
                switch (mapping.ActDestFieldDataType)
                {
                    // An int is returned as is; other values go through their string form, so a
                    // double 12 ("12") parses but 12.5 ("12.5") fails and throws.
                    case ActFieldDataType.Number:
                        {
                            if (returnValue == null)
                                return null;
                            if (returnValue is int)
                                return (int)returnValue;
                            else
                            {
                                int parsedInt = 0;
                                if (int.TryParse(sValue, out parsedInt))
                                    return parsedInt;
                            }
                            throw new Exception(string.Format("Could not convert the result into an integer: '{0}'", sValue));
                        }
                    // A decimal is returned unchanged; a double such as 199.95 is parsed from its
                    // string form into 199.95m.
                    case ActFieldDataType.Currency:
                        {
                            //parse the result into a decimal
                            if (returnValue == null)
                                return null;

                            if (returnValue is Decimal)
                                return (Decimal)returnValue;
                            else
                            {
                                Decimal parsedDecimal = 0;
                                if (Decimal.TryParse(sValue, out parsedDecimal))
                                    return parsedDecimal;
                            }
                            throw new Exception(string.Format("Could not convert the result into a decimal: '{0}'", sValue));
                        }
                    case ActFieldDataType.Character:
                        {
                            return sValue;
                        }
                    // Date destinations drop the time part, whether the value was already a
                    // DateTime or parsed from text.
                    case ActFieldDataType.Date:
                        {
                            if (returnValue == null)
                                return null;

                            if (returnValue is DateTime)
                                return ((DateTime)returnValue).Date;
                            else
                            {
                                DateTime parsedDate;
                                if (DateTime.TryParse(sValue, out parsedDate))
                                    return parsedDate.Date;
                            }
                            throw new Exception(string.Format("Could not convert the result into a date: '{0}'", sValue));
                        }
                    // Unlike the Date case, the time of day is kept.
                    case ActFieldDataType.DateTime:
                        {
                            if (returnValue == null)
                                return null;

                            if (returnValue is DateTime)
                                return (DateTime)returnValue;
                            else
                            {
                                DateTime parsedDateTime;
                                if (DateTime.TryParse(sValue, out parsedDateTime))
                                    return parsedDateTime;
                            }
                            throw new Exception(string.Format("Could not convert the result into a DateTime: '{0}'", sValue));
                        }
                    // Any other destination type gets the string form of the result.
                    default:
                        {
                            return sValue;
                        }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to retrieve the aggregate value for card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Builds a twelve-month chart of invoiced totals for one card, ending with the current
        /// month.
        /// </summary>
        public AFMChart GetInvoiceChart(int cardRecordID)
        {
            try
            {
                AFMChart chart = new AFMChart();

                DateTime today = DateTime.Today;
                // Start of the window is the first day of the month eleven months back; if today
                // falls in March, the months run from April of the previous year through March.
                DateTime startDate = new DateTime(today.Year, today.Month, 1).AddMonths(-11);
                // The query is deferred, so each Where in the loop below runs it again over the
                // whole cache table; "Q" invoices are left out, and rows dated after this month
                // form groups that the loop never reads.
                var monthTotals = from row in CacheTable.Rows.Cast<DataRow>() 
                                  where ((row["CardRecordID"] is int) && 
                                         ((row["CardRecordID"] != DBNull.Value)) && 
                                         ((int)row["CardRecordID"] == cardRecordID) && 
                                         ((DateTime)row["Date"] >= startDate) && 
                                         ((string)row["InvoiceStatusID"] != "Q"))
                                  orderby (DateTime)row["Date"]
                                  group row by new { ((DateTime)row["Date"]).Year, ((DateTime)row["Date"]).Month } into monthGroup
                                  select new { Year = monthGroup.Key.Year, Month = monthGroup.Key.Month, Total = monthGroup.Sum(row => (double)row["TotalInvoiced"]) };
                DateTime currentMonth = startDate;
                // Exactly 12 items are always added, in month order, with 0 for months that have
                // no invoices, so the chart has no gaps.
                for (int i = 0; i < 12; i++)
                {
                    AFMChartItem item = new AFMChartItem();
                    item.Key = currentMonth.ToString("MMMM yyyy");
                    var monthTotal = monthTotals.Where(g => ((g.Year == currentMonth.Year) && (g.Month == currentMonth.Month))).FirstOrDefault();
                    if (monthTotal != null)
                    {
                        item.Value = monthTotal.Total;
                    }
                    else
                    {
                        item.Value = 0;
                    }
                    chart.ChartItems.Add(item);
                    currentMonth = currentMonth.AddMonths(1);
                }

                // The title spans the first charted month to the current month.
                chart.Title = string.Format("Invoice Totals - {0} to {1}", startDate.ToString("MMMM yyyy"), today.ToString("MMMM yyyy"));
                return chart;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to retrieve the invoice chart for card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Returns the cards owning an exact invoice number match; a card appears once for each
        /// matching invoice, so the list can hold repeats.
        /// </summary>
        public List<int> FindInvoiceNumber(string invoiceNumber, out string selectedInvoiceNumber, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                Int32 invoiceNo = 0;
                if (Int32.TryParse(invoiceNumber, out invoiceNo))
                {
                    // Numeric input is zero-padded to eight digits so "123" matches "00000123";
                    // non-numeric input is compared unchanged, and the normalised text goes back
                    // to the caller through selectedInvoiceNumber.
                    invoiceNumber = string.Format("{0:00000000}", invoiceNo);
                }
                selectedInvoiceNumber = invoiceNumber;

                // Dates filter only when both bounds are given; with one or neither, every
                // matching invoice counts regardless of date.
                if (fromDate.HasValue && toDate.HasValue)
                {
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where (((row["CardRecordID"] != null)) && (row["CardRecordID"] != DBNull.Value) && (row["InvoiceNumber"] != null) && (row["InvoiceNumber"] != DBNull.Value) && (row["InvoiceNumber"] is string) && ((string)row["InvoiceNumber"] == invoiceNumber) && (row["Date"] != null) && (row["Date"] != DBNull.Value) && (row["Date"] is DateTime) && ((DateTime)row["Date"] >= fromDate.Value) && ((DateTime)row["Date"] <= toDate.Value)) select (int)row["CardRecordID"];
                    return cardIDs.ToList();
                }
                else
                {
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where (((row["CardRecordID"] != null)) && (row["CardRecordID"] != DBNull.Value) && (row["InvoiceNumber"] != null) && (row["InvoiceNumber"] != DBNull.Value) && (row["InvoiceNumber"] is string) && ((string)row["InvoiceNumber"] == invoiceNumber)) select (int)row["CardRecordID"];
                    return cardIDs.ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to search for the invoice number: {0}", invoiceNumber), ex);
            }
        }

        /// <summary>
        /// Returns each card whose summed TotalPaid is strictly greater than value; for example
        /// payments of 40 and 70 against a value of 100 sum to 110 and include the card.
        /// </summary>
        public List<int> FindCardsTotalPaid(double value, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                if (fromDate.HasValue && toDate.HasValue)
                {
                    // Grouping by card makes each card ID appear once; the date filter applies
                    // before summing and only when both bounds are set.
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] != null) && (row["CardRecordID"] != DBNull.Value) && (row["Date"] != null) && (row["Date"] != DBNull.Value) && (row["Date"] is DateTime) && ((DateTime)row["Date"] >= fromDate.Value) && ((DateTime)row["Date"] <= toDate.Value)) group row by row["CardRecordID"] into cardGroup where (cardGroup.Sum(r => (double)r["TotalPaid"]) > value) select (int)cardGroup.Key;
                    return cardIDs.ToList();
                }
                else
                {
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] != null) && (row["CardRecordID"] != DBNull.Value)) group row by row["CardRecordID"] into cardGroup where (cardGroup.Sum(r => (double)r["TotalPaid"]) > value) select (int)cardGroup.Key;
                    return cardIDs.ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to search for the cards with the total outstanding: {0}", value), ex);
            }
        }

        /// <summary>
        /// Same grouping and date rules as FindCardsTotalPaid, but sums OutstandingBalance per
        /// card.
        /// </summary>
        public List<int> FindCardsOutstanding(double value, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                if (fromDate.HasValue && toDate.HasValue)
                {
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] != null) && (row["CardRecordID"] != DBNull.Value) && (row["Date"] != null) && (row["Date"] != DBNull.Value) && (row["Date"] is DateTime) && ((DateTime)row["Date"] >= fromDate.Value) && ((DateTime)row["Date"] <= toDate.Value)) group row by row["CardRecordID"] into cardGroup where (cardGroup.Sum(r => (double)r["OutstandingBalance"]) > value) select (int)cardGroup.Key;
                    return cardIDs.ToList();
                }
                else
                {
                    var cardIDs = from row in CacheTable.Rows.Cast<DataRow>() where ((row["CardRecordID"] != null) && (row["CardRecordID"] != DBNull.Value)) group row by row["CardRecordID"] into cardGroup where (cardGroup.Sum(r => (double)r["OutstandingBalance"]) > value) select (int)cardGroup.Key;
                    return cardIDs.ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to search for the cards with the total outstanding: {0}", value), ex);
            }
        }

        /// <summary>
        /// Maps one cached row onto a MyobCacheSale through DataHelper.RowValue; TotalLines,
        /// TotalTax and TotalInvoiced are read by the queries above but not copied onto the sale.
        /// </summary>
        private AFM.Shared.MyobCacheSale BuildSaleFromRow(DataRow saleRow)
        {
            AFM.Shared.MyobCacheSale sale = new AFM.Shared.MyobCacheSale();
            sale.CardRecordID = AFM.Shared.DataHelper.RowValue<int>(saleRow, "CardRecordID");
            sale.SaleID = AFM.Shared.DataHelper.RowValue<int>(saleRow, "SaleID");
            sale.SaleDate = AFM.Shared.DataHelper.RowValue<DateTime>(saleRow, "Date");
            sale.InvoiceNumber = AFM.Shared.DataHelper.RowValue<string>(saleRow, "InvoiceNumber");
            sale.CustomerPONumber = AFM.Shared.DataHelper.RowValue<string>(saleRow, "CustomerPONumber");
            sale.TotalPaid = AFM.Shared.DataHelper.RowValue<double>(saleRow, "TotalPaid");
            sale.OutstandingBalance = AFM.Shared.DataHelper.RowValue<double>(saleRow, "OutstandingBalance");
            sale.InvoiceStatusID = AFM.Shared.DataHelper.RowValue<string>(saleRow, "InvoiceStatusID");
            sale.SalesPersonID = AFM.Shared.DataHelper.RowValue<int>(saleRow, "SalesPersonID");
            sale.CurrencyID = AFM.Shared.DataHelper.RowValue<int>(saleRow, "CurrencyID");
            return sale;
        }
    }
}
