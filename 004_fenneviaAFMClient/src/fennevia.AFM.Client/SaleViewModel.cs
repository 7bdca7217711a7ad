/*
 * Copies a cached sale into a display object and works out the status label and money columns the
 * sale grid shows. The constructor maps the status code to text and splits the money into Amount,
 * Quoted and OutstandingBalance. The caller must call SetAgedDays separately, passing its terms
 * setting and current day, to fill AgedDays, and only open sales get a value.
 */
using System;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    /// <summary>
    /// Extends MyobCacheSale for display on the AFM window
    /// </summary>
    public class SaleViewModel : MyobCacheSale
    {
        public SaleViewModel(MyobCacheSale cacheSale)
        {
            CardRecordID = cacheSale.CardRecordID;
            CurrencyID = cacheSale.CurrencyID;
            CustomerPONumber = cacheSale.CustomerPONumber;
            InvoiceNumber = cacheSale.InvoiceNumber;
            InvoiceStatusID = cacheSale.InvoiceStatusID;
            OutstandingBalance = cacheSale.OutstandingBalance;
            SaleDate = cacheSale.SaleDate;
            SaleID = cacheSale.SaleID;
            SalesPersonID = cacheSale.SalesPersonID;
            TotalPaid = cacheSale.TotalPaid;
            Jobs = cacheSale.Jobs;

            FormattedSaleDate = SaleDate.ToShortDateString();

            // A code outside the five listed leaves InvoiceStatus null.
            switch (InvoiceStatusID)
            {
                case "O":
                    {
                        InvoiceStatus = "Open";
                        break;
                    }
                case "C":
                    {
                        InvoiceStatus = "Closed";
                        break;
                    }
                case "CR":
                    {
                        InvoiceStatus = "Credit";
                        break;
                    }
                case "OR":
                    {
                        InvoiceStatus = "Order";
                        break;
                    }
                case "Q":
                    {
                        InvoiceStatus = "Quote";
                        break;
                    }
            }

            // Amount is paid plus outstanding, e.g. 40 + 60 = 100, while a quote ("Q") shows 0.
            if (InvoiceStatusID != "Q")
            {
                Amount = TotalPaid + OutstandingBalance;
            }
            else
            {
                Amount = 0;
            }

            // Only open ("O") and credit ("CR") sales keep a balance owing. Every other status
            // moves the balance into Quoted and zeroes OutstandingBalance, so an order with 60
            // outstanding shows Quoted 60 and Outstanding 0. Amount was computed first, so it
            // still includes that 60.
            if (InvoiceStatusID != "O" && InvoiceStatusID != "CR")
            {
                Quoted = OutstandingBalance;
                OutstandingBalance = 0;
            }
            else
            {
                Quoted = 0;
            }
        }
      
        /// <summary>
        /// The aged receivables days of an open sale (Options): days since the sale date or, using the card's terms, days overdue.
        /// </summary>
        public void SetAgedDays(bool useTermsForAgedReceivables, int balanceDueDays, DateTime today)
        {
            if (InvoiceStatusID != "O")
            {
                AgedDays = null;
                return;
            }

            // Counts whole days between the date parts, ignoring time of day. With terms, a sale
            // 45 days old on 30-day terms ages to 15, and one not yet due goes negative.
            int daysSinceSale = (today.Date - SaleDate.Date).Days;
            AgedDays = useTermsForAgedReceivables ? daysSinceSale - balanceDueDays : daysSinceSale;
        }

        public int? AgedDays { get; private set; }
        public string FormattedSaleDate { get; set; }
        public double Quoted { get; set; } 
        public double Amount { get; set; }
        public string InvoiceStatus { get; set; }
    }
}
