/*
 * Serves purchase lookups from a cached table of purchase rows instead of querying per call.
 * CacheSQL picks the query by table layout. The 2011 layout reads PurchaseBills and renames
 * PurchaseDate to Date, so every later filter can use the single column name "Date". The public
 * methods filter the inherited CacheTable with LINQ and return one of three things: recent
 * purchases as objects, a twelve-month chart of invoiced totals, or lists of card record IDs that
 * match a purchase number or a paid or outstanding threshold. Each public method wraps any failure
 * in a new Exception that keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
  public class PurchasesCache : TableCache
  {
    #region Constructor
    /// <summary>
    /// The flag goes to the base class and is read back through Is2011Connection when CacheSQL is
    /// built.
    /// </summary>
    public PurchasesCache(bool is2011Connection)
      : base(is2011Connection)
    {
    }
    #endregion

    #region Public Overridden Members
    #region CacheSQL
    public override string CacheSQL
    {
      // Both branches return the same column names, compute TotalInvoiced as TotalLines plus
      // TotalTax, and sort rows by card with the newest first.
      get
      {
        // 2011 release is quite different in the structure of tables
        if (Is2011Connection)
          return "SELECT CardRecordID, PurchaseID, PurchaseDate as Date, PurchaseNumber, SupplierInvoiceNumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, (TotalLines+TotalTax) as TotalInvoiced, PurchaseStatusID, CurrencyID FROM PurchaseBills ORDER BY CardRecordID, PurchaseDate DESC";
        else
          return "SELECT CardRecordID, PurchaseID, Date, PurchaseNumber, SupplierInvoiceNumber, TotalPaid, OutstandingBalance, TotalLines, TotalTax, (TotalLines+TotalTax) as TotalInvoiced, PurchaseStatusID, CurrencyID FROM Purchases ORDER BY CardRecordID, Date DESC";
      }
    }
    #endregion
    #endregion

    #region Public Members
    #region GetPurchases
    /// <summary>
    /// Returns up to maximumPurchases purchases for one card, newest first. Rows whose CardRecordID
    /// is not an int or whose Date is null are skipped. A maximumPurchases of zero or less yields
    /// an empty list, because Take then returns nothing.
    /// </summary>
    public List<MyobCachePurchase> GetPurchases(int cardRecordID, int maximumPurchases)
    {
      try
      {
        // The query runs lazily when the foreach below enumerates it, which is still inside the
        // try, so errors raised while filtering are wrapped too.
        IEnumerable<System.Data.DataRow> recentPurchases = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != DBNull.Value && row["CardRecordID"] is int && (int)row["CardRecordID"] == cardRecordID && row["Date"] != DBNull.Value).OrderByDescending(row => row["Date"]).Take(maximumPurchases);
        List<MyobCachePurchase> purchases = new List<MyobCachePurchase>();
        foreach (System.Data.DataRow purchaseRow in recentPurchases)
        {
          purchases.Add(BuildPurchaseFromRow(purchaseRow));
        }
        return purchases;
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to search for the MYOB card with the card record ID: {0}", cardRecordID), ex);
      }
    }
    #endregion

    #region GetInvoiceChart
    /// <summary>
    /// Builds a chart of exactly twelve items, one per calendar month ending with the current
    /// month. Each item holds the sum of TotalInvoiced for this card's purchases dated in that
    /// month, leaving out purchases whose PurchaseStatusID is "Q".
    /// </summary>
    public AFMChart GetInvoiceChart(int cardRecordID)
    {
      try
      {
        AFMChart chart = new AFMChart();
        DateTime today = DateTime.Today;
        // This is the first day of the month eleven months back. With today in March, the window
        // starts on the first of April of the previous year, and the loop ends on the current
        // March.
        DateTime startDate = new DateTime(today.Year, today.Month, 1).AddMonths(-11);

        IEnumerable<MonthTotal<int, int, double>> monthGroups = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] is int && row["CardRecordID"] != DBNull.Value && (int)row["CardRecordID"] == cardRecordID && (DateTime)row["Date"] >= startDate && (string)row["PurchaseStatusID"] != "Q").OrderBy(row => (DateTime)row["Date"]).GroupBy(row => new DateTime(((DateTime)row["Date"]).Year, ((DateTime)row["Date"]).Month, 1)).Select(monthGroup => new MonthTotal<int, int, double>(monthGroup.Key.Year, monthGroup.Key.Month, monthGroup.Sum(row => (double)row["TotalInvoiced"])));

        DateTime currentMonth = startDate;
        // A month with no matching purchases still gets an item with value 0, so the chart always
        // shows twelve consecutive months, even for a card with no purchases.
        for (int i = 0; i < 12; i++)
        {
          AFMChartItem chartItem = new AFMChartItem();
          chartItem.Key = currentMonth.ToString("MMMM yyyy");
          MonthTotal<int, int, double> foundMonthGroup = monthGroups.Where(g => g.Year == currentMonth.Year && g.Month == currentMonth.Month).FirstOrDefault();
          if (foundMonthGroup != null)
            chartItem.Value = foundMonthGroup.Total;
          else
            chartItem.Value = 0;
          chart.ChartItems.Add(chartItem);

          currentMonth = currentMonth.AddMonths(1);
        }
        chart.Title = string.Format("Total Invoiced - {0} to {1}", startDate.ToString("MMMM yyyy"), today.ToString("MMMM yyyy"));
        return chart;
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to retrieve the invoice chart for card record ID: {0}", cardRecordID), ex);
      }
    }
    #endregion

    #region FindInvoiceNumber
    /// <summary>
    /// Returns the card record IDs of rows whose PurchaseNumber equals the searched number, one
    /// entry per matching row, so a card with two matching purchases appears twice. The date filter
    /// applies only when both fromDate and toDate are given, and it includes both ends.
    /// selectedPurchaseNumber reports the number actually searched for.
    /// </summary>
    public List<int> FindInvoiceNumber(string purchaseNumber, out string selectedPurchaseNumber, DateTime? fromDate = null, DateTime? toDate = null)
    {
      try
      {
        int convertedPurchaseNumber = 0;
        // Input that parses as an int is zero-padded to eight digits, so "123" becomes "00000123".
        // Text that does not parse is compared unchanged.
        if (Int32.TryParse(purchaseNumber, out convertedPurchaseNumber))
          purchaseNumber = string.Format("{0:00000000}", convertedPurchaseNumber);
        selectedPurchaseNumber = purchaseNumber;

        if (fromDate.HasValue && toDate.HasValue)
        {
          IEnumerable<int> purchaseInvoices = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value && row["PurchaseNumber"] != null && row["PurchaseNumber"] != DBNull.Value && row["PurchaseNumber"] is string && (string)row["PurchaseNumber"] == purchaseNumber && row["Date"] != null && row["Date"] != DBNull.Value && row["Date"] is DateTime && (DateTime)row["Date"] >= fromDate.Value && (DateTime)row["Date"] <= toDate.Value).Select(row => (int)(row["CardRecordID"]));
          return purchaseInvoices.ToList();
        }
        else
        {
          IEnumerable<int> purchaseInvoices = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value && row["PurchaseNumber"] != null && row["PurchaseNumber"] != DBNull.Value && row["PurchaseNumber"] is string && (string)row["PurchaseNumber"] == purchaseNumber).Select(row => (int)(row["CardRecordID"]));
          return purchaseInvoices.ToList();
        }
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to search for the purchase number: {0}", purchaseNumber), ex);
      }
    }
    #endregion

    #region FindCardsTotalPaid
    /// <summary>
    /// Returns the IDs of cards whose summed TotalPaid is strictly greater than value. For example,
    /// purchases paying 40 and 70 sum to 110, which passes for a value of 100 but not for 110. With
    /// both dates given, only purchases inside the inclusive range count toward the sum; otherwise
    /// all of the card's purchases count.
    /// </summary>
    public List<int> FindCardsTotalPaid(double value, DateTime? fromDate = null, DateTime? toDate = null)
    {
      try
      {
        if (fromDate.HasValue && toDate.HasValue)
        {
          // Grouping by CardRecordID makes each qualifying card appear once in the result.
          IEnumerable<int> cardRecordIDs = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value && row["Date"] != null && row["Date"] != DBNull.Value && row["Date"] is DateTime && (DateTime)row["Date"] >= fromDate.Value && (DateTime)row["Date"] <= toDate.Value).GroupBy(row => row["CardRecordID"]).Where(cardGroup => cardGroup.Sum(r => (double)r["TotalPaid"]) > value).Select(cardGroup => (int)cardGroup.Key);
          return cardRecordIDs.ToList();
        }
        else
        {
          IEnumerable<int> cardRecordIDs = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && (row["CardRecordID"] != DBNull.Value)).GroupBy(row => row["CardRecordID"]).Where(cardGroup => cardGroup.Sum(r => (double)r["TotalPaid"]) > value).Select(cardGroup => (int)cardGroup.Key);
          return cardRecordIDs.ToList();
        }
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to search for the cards with the total outstanding: {0}", value), ex);
      }
    }
    #endregion

    #region FindCardsOutstanding
    /// <summary>
    /// Works like FindCardsTotalPaid but sums OutstandingBalance, returning a card when its
    /// outstanding total over the chosen purchases exceeds value.
    /// </summary>
    public List<int> FindCardsOutstanding(double value, DateTime? fromDate = null, DateTime? toDate = null)
    {
      try
      {
        if (fromDate.HasValue && toDate.HasValue)
        {
          IEnumerable<int> cardRecordIDs = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && row["CardRecordID"] != DBNull.Value && row["Date"] != null && row["Date"] != DBNull.Value && row["Date"] is DateTime && (DateTime)row["Date"] >= fromDate.Value && (DateTime)row["Date"] <= toDate.Value).GroupBy(row => row["CardRecordID"]).Where(cardGroup => cardGroup.Sum(r => (double)r["OutstandingBalance"]) > value).Select(cardGroup => (int)cardGroup.Key);
          return cardRecordIDs.ToList();
        }
        else
        {
          IEnumerable<int> cardRecordIDs = CacheTable.Rows.Cast<System.Data.DataRow>().Where(row => row["CardRecordID"] != null && (row["CardRecordID"] != DBNull.Value)).GroupBy(row => row["CardRecordID"]).Where(cardGroup => cardGroup.Sum(r => (double)r["OutstandingBalance"]) > value).Select(cardGroup => (int)cardGroup.Key);
          return cardRecordIDs.ToList();
        }
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to search for the cards with the total outstanding: {0}", value), ex);
      }
    }
    #endregion
    #endregion

    #region Private Methods
    #region BuildPurchaseFromRow
    /// <summary>
    /// Copies one cached row into a MyobCachePurchase. Under the 2011 layout, the Date column holds
    /// PurchaseDate because of the alias in CacheSQL.
    /// </summary>
    private MyobCachePurchase BuildPurchaseFromRow(System.Data.DataRow purchaseRow)
    {
      MyobCachePurchase purchase = new MyobCachePurchase();
      purchase.CardRecordID = DataHelper.RowValue<int>(purchaseRow, "CardRecordID");
      purchase.PurchaseID = DataHelper.RowValue<int>(purchaseRow, "PurchaseID");
      purchase.PurchaseDate = DataHelper.RowValue<DateTime>(purchaseRow, "Date");
      purchase.PurchaseNumber = DataHelper.RowValue<string>(purchaseRow, "PurchaseNumber");
      purchase.SupplierInvoiceNumber = DataHelper.RowValue<string>(purchaseRow, "SupplierInvoiceNumber");
      purchase.TotalPaid = DataHelper.RowValue<double>(purchaseRow, "TotalPaid");
      purchase.OutstandingBalance = DataHelper.RowValue<double>(purchaseRow, "OutstandingBalance");
      purchase.PurchaseStatusID = DataHelper.RowValue<string>(purchaseRow, "PurchaseStatusID");
      purchase.CurrencyID = DataHelper.RowValue<int>(purchaseRow, "CurrencyID");
      return purchase;
    }
    #endregion
    #endregion
  }
}
