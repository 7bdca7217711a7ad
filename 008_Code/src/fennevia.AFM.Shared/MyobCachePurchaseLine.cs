/*
 * Holds one line of a purchase, repeating the PurchaseID, PurchaseDate and CardRecordID fields of
 * MyobCachePurchase alongside the job the line is charged to. All members serialize by data
 * contract and nothing is computed.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCachePurchaseLine
    {
        #region Properties
        #region PurchaseID
        private int _purchaseID;
        [DataMember()]
        public int PurchaseID
        {
            get { return _purchaseID;}
            set { _purchaseID = value;}
        }
        #endregion // PurchaseID Property

        #region PurchaseLineID
        private int _purchaseLineID;
        [DataMember()]
        public int PurchaseLineID
        {
            get { return _purchaseLineID;}
            set { _purchaseLineID = value;}
        }
        #endregion // PurchaseLineID Property

        #region Description
        private String _description;
        [DataMember()]
        public String Description
        {
            get { return _description;}
            set { _description = value;}
        }
        #endregion // Description Property

        #region TaxInclusiveAmount
        /// <summary>
        /// Only a tax-inclusive amount is kept, so a tax-exclusive figure needs a tax rate from
        /// outside this class.
        /// </summary>
        private double _taxInclusiveAmount;
        [DataMember()]
        public double TaxInclusiveAmount
        {
            get { return _taxInclusiveAmount;}
            set { _taxInclusiveAmount = value;}
        }
        #endregion // TaxInclusiveAmount Property

        #region JobID
        /// <summary>
        /// JobID defaults to 0 when unset, while JobNumber and JobName default to null; the three
        /// are not checked against each other.
        /// </summary>
        private int _jobID;
        [DataMember()]
        public int JobID
        {
            get { return _jobID;}
            set { _jobID = value;}
        }
        #endregion // JobID Property

        #region JobNumber
        private String _jobNumber;
        [DataMember()]
        public String JobNumber
        {
            get { return _jobNumber; }
            set { _jobNumber = value; }
        }
        #endregion // JobNumber Property

        #region JobName
        private String _jobName;
        [DataMember()]
        public String JobName
        {
            get { return _jobName; }
            set { _jobName = value; }
        }
        #endregion // JobName Property

        #region PurchaseDate
        /// <summary>
        /// Left unassigned, PurchaseDate is DateTime.MinValue.
        /// </summary>
        private DateTime _purchaseDate;
        [DataMember()]
        public DateTime PurchaseDate
        {
            get { return _purchaseDate;}
            set { _purchaseDate = value;}
        }
        #endregion // PurchaseDate Property

        #region CardRecordID
        private int _cardRecordID;
        [DataMember()]
        public int CardRecordID
        {
            get { return _cardRecordID;}
            set { _cardRecordID = value;}
        }
        #endregion // CardRecordID Property

        #region ItemQuantity
        /// <summary>
        /// ItemQuantity is nullable, so a line can carry no quantity at all, distinct from a
        /// quantity of 0; readers must check HasValue before using Value.
        /// </summary>
        private Nullable<double> _itemQuantity;
        [DataMember()]
        public Nullable<double> ItemQuantity
        {
            get { return _itemQuantity;}
            set { _itemQuantity = value;}
        }
        #endregion // ItemQuantity Property

        #endregion // Properties
    }
}
