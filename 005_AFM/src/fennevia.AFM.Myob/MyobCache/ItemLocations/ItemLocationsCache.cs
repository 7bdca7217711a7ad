/*
 * Caches the ItemLocations table, where each row links an ItemID to a LocationID with its stock
 * quantities. Hands the whole table back as MyobCacheItemLocation objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class ItemLocationsCache : TableCache
    {
        public ItemLocationsCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                return "SELECT ItemLocationID, ItemID, LocationID, QuantityOnHand, SellOnOrder, PurchaseOnOrder FROM ItemLocations";
            }
        }

        /// <summary>
        /// Converts every cached row in table order. An empty cache gives an empty list. A failure
        /// on any row is rethrown wrapped, so no partial list is returned.
        /// </summary>
        public List<MyobCacheItemLocation> GetAllItemLocations()
        {
            try
            {
                List<MyobCacheItemLocation> itemLocations = new List<MyobCacheItemLocation>();

                foreach (DataRow row in this.CacheTable.Rows)
                {
                    MyobCacheItemLocation itemLocation = BuildFromRow(row);
                    itemLocations.Add(itemLocation);
                }

                return itemLocations;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to return all the ItemLocations from the MYOB cache", ex);
            }
        }

        /// <summary>
        /// The three quantity columns are read as double and the three ID columns as int through
        /// DataHelper.RowValue, matching CacheSQL.
        /// </summary>
        private MyobCacheItemLocation BuildFromRow(DataRow row)
        {
            return new MyobCacheItemLocation
            {
                ItemLocationID = DataHelper.RowValue<int>(row, "ItemLocationID"),
                ItemID = DataHelper.RowValue<int>(row, "ItemID"),
                LocationID = DataHelper.RowValue<int>(row, "LocationID"),
                QuantityOnHand = DataHelper.RowValue<double>(row, "QuantityOnHand"),
                SellOnOrder = DataHelper.RowValue<double>(row, "SellOnOrder"),
                PurchaseOnOrder = DataHelper.RowValue<double>(row, "PurchaseOnOrder"),
            };
        }
    }
}
