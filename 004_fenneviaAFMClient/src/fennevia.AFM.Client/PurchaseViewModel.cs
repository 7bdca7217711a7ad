/*
 * Display wrapper over a cached purchase: the constructor copies the base fields, then derives a
 * short date string, a readable status, a total amount and a quoted figure.
 */
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    public class PurchaseViewModel : MyobCachePurchase
    {
        public PurchaseViewModel(MyobCachePurchase cachePurchase)
            : base()
        {
            this.CardRecordID = cachePurchase.CardRecordID;
            this.CurrencyID = cachePurchase.CurrencyID;
            this.PurchaseNumber = cachePurchase.PurchaseNumber;
            this.SupplierInvoiceNumber = cachePurchase.SupplierInvoiceNumber;
            this.PurchaseStatusID = cachePurchase.PurchaseStatusID;
            this.OutstandingBalance = cachePurchase.OutstandingBalance;
            this.PurchaseDate = cachePurchase.PurchaseDate;
            this.PurchaseID = cachePurchase.PurchaseID;
            this.TotalPaid = cachePurchase.TotalPaid;

            FormattedPurchaseDate = PurchaseDate.ToShortDateString();
            // Codes not listed here leave PurchaseStatus null.
            switch (PurchaseStatusID)
            {
                case "O":
                    PurchaseStatus = "Open";
                    break;
                case "C":
                    PurchaseStatus = "Closed";
                    break;
                case "DR":
                    PurchaseStatus = "Drawn";
                    break;
                case "OR":
                    PurchaseStatus = "Order";
                    break;
                case "Q":
                    PurchaseStatus = "Quote";
                    break;
            }

            // Amount is computed before the balance is moved below: status "Q" with TotalPaid 0
            // and OutstandingBalance 250 gives Amount 250, Quoted 250 and OutstandingBalance 0.
            Amount = TotalPaid + OutstandingBalance;
            // Only open and drawn purchases keep an outstanding balance; every other status,
            // including unlisted codes, reports it as Quoted instead.
            if (PurchaseStatusID != "O" && PurchaseStatusID != "DR")
            {
                Quoted = OutstandingBalance;
                OutstandingBalance = 0;
            }
            else
            {
                Quoted = 0;
            }
        }

        public string FormattedPurchaseDate
        {
            get;
            set;
        }

        public double Quoted
        {
            get;
            set;
        }

        public double Amount
        {
            get;
            set;
        }

        public string PurchaseStatus
        {
            get;
            set;
        }

    }
}
