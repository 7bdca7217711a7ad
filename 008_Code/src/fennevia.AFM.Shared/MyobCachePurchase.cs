/*
 * Holds the header of one purchase: the card it is with, its date, its numbers, the amounts paid
 * and owed, a status code and a currency. It is a plain data contract whose members all serialize,
 * and it computes nothing from them.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCachePurchase
    {
        #region Properties
        #region CardRecordID
        /// <summary>
        /// CardRecordID shares its name and int type with the CardRecordID of the card classes, so
        /// a card can be found by matching it.
        /// </summary>
        private int _cardRecordID;
        [DataMember()]
        public int CardRecordID
        {
            get { return _cardRecordID;}
            set { _cardRecordID = value;}
        }
        #endregion // CardRecordID Property

        #region PurchaseID
        private int _purchaseID;
        [DataMember()]
        public int PurchaseID
        {
            get { return _purchaseID;}
            set { _purchaseID = value;}
        }
        #endregion // PurchaseID Property

        #region PurchaseDate
        /// <summary>
        /// A DateTime that is never assigned stays DateTime.MinValue, which serializes as a real
        /// date rather than as a missing one.
        /// </summary>
        private DateTime _purchaseDate;
        [DataMember()]
        public DateTime PurchaseDate
        {
            get { return _purchaseDate;}
            set { _purchaseDate = value;}
        }
        #endregion // PurchaseDate Property

        #region PurchaseNumber
        /// <summary>
        /// PurchaseNumber and SupplierInvoiceNumber are text, so leading zeros and letters are
        /// kept.
        /// </summary>
        private String _purchaseNumber;
        [DataMember()]
        public String PurchaseNumber
        {
            get { return _purchaseNumber;}
            set { _purchaseNumber = value;}
        }
        #endregion // PurchaseNumber Property

        #region SupplierInvoiceNumber
        private String _supplierInvoiceNumber;
        [DataMember()]
        public String SupplierInvoiceNumber
        {
            get { return _supplierInvoiceNumber;}
            set { _supplierInvoiceNumber = value;}
        }
        #endregion // SupplierInvoiceNumber Property

        #region TotalPaid
        /// <summary>
        /// TotalPaid and OutstandingBalance are stored separately; this class neither derives one
        /// from the other nor rounds them to cents.
        /// </summary>
        private double _totalPaid;
        [DataMember()]
        public double TotalPaid
        {
            get { return _totalPaid;}
            set { _totalPaid = value;}
        }
        #endregion // TotalPaid Property

        #region OutstandingBalance
        private double _outstandingBalance;
        [DataMember()]
        public double OutstandingBalance
        {
            get { return _outstandingBalance;}
            set { _outstandingBalance = value;}
        }
        #endregion // OutstandingBalance Property

        #region PurchaseStatusID
        /// <summary>
        /// PurchaseStatusID is a string, unlike the int IDs around it, so it compares as text.
        /// </summary>
        private String _purchaseStatusID;
        [DataMember()]
        public String PurchaseStatusID
        {
            get { return _purchaseStatusID;}
            set { _purchaseStatusID = value;}
        }
        #endregion // PurchaseStatusID Property

        #region CurrencyID
        private int _currencyID;
        [DataMember()]
        public int CurrencyID
        {
            get { return _currencyID;}
            set { _currencyID = value;}
        }
        #endregion // CurrencyID Property

        #endregion // Properties
    }
}
