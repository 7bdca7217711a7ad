/*
 * Records stock figures for one item at one location as a plain data contract with no logic or
 * constructor. LocationID shares its name and int type with MyobCacheLocation.LocationID.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheItemLocation
    {
        #region Properties
        #region ItemLocationID
        /// <summary>
        /// ItemLocationID is a separate key from the ItemID and LocationID pair; nothing here ties
        /// them together or checks uniqueness.
        /// </summary>
        private int _itemLocationID;
        [DataMember()]
        public int ItemLocationID
        {
            get { return _itemLocationID;}
            set { _itemLocationID = value;}
        }
        #endregion // ItemLocationID Property

        #region ItemID
        private int _itemID;
        [DataMember()]
        public int ItemID
        {
            get { return _itemID;}
            set { _itemID = value;}
        }
        #endregion // ItemID Property

        #region LocationID
        private int _locationID;
        [DataMember()]
        public int LocationID
        {
            get { return _locationID;}
            set { _locationID = value;}
        }
        #endregion // LocationID Property

        #region QuantityOnHand
        /// <summary>
        /// The three quantities are doubles that default to 0, so an unset figure reads as zero.
        /// </summary>
        private double _quantityOnHand;
        [DataMember()]
        public double QuantityOnHand
        {
            get { return _quantityOnHand;}
            set { _quantityOnHand = value;}
        }
        #endregion // QuantityOnHand Property

        #region SellOnOrder
        /// <summary>
        /// SellOnOrder and PurchaseOnOrder are held apart from QuantityOnHand; this class derives
        /// no available or net figure from them.
        /// </summary>
        private double _sellOnOrder;
        [DataMember()]
        public double SellOnOrder
        {
            get { return _sellOnOrder; }
            set { _sellOnOrder = value; }
        }
        #endregion // SellOnOrder Property

        #region PurchaseOnOrder
        private double _purchaseOnOrder;
        [DataMember()]
        public double PurchaseOnOrder
        {
            get { return _purchaseOnOrder; }
            set { _purchaseOnOrder = value; }
        }
        #endregion // PurchaseOnOrder Property

        #endregion // Properties
    }
}
