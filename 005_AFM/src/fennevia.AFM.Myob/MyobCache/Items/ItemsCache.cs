/*
 * Answers MYOB item lookups from rows held in the inherited CacheTable, whose query is given by
 * CacheSQL. GetAllItems turns every cached row into a MyobCacheItem through BuildFromRow and
 * filters by active state and search text. When a locations cache is passed, it attaches the
 * matching location rows to each item, then returns one page of the matches along with two counts.
 * GetItemNumberName reads the combined number-and-name column that the query builds. Both lookups
 * rewrap any failure in an exception whose message names the operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class ItemsCache: TableCache
    {
        public ItemsCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                // ItemNumberName joins two columns, so number "A100" and name "Widget" give "A100
                // (Widget)". Ordering by ItemNumber fixes the row order that paging in GetAllItems
                // depends on.
                return "SELECT ItemID, ItemName, ItemNumber, ItemDescription, UseDescription, IsInactive, SellOnOrder, PurchaseOnOrder, QuantityOnHand, BaseSellingPrice, PriceIsInclusive, SellTaxCodeID, ItemIsInventoried, ItemIsSold, [ItemNumber]+' ('+[ItemName]+')' AS ItemNumberName FROM Items ORDER BY ItemNumber ASC";
            }
        }

        /// <summary>
        /// Passes a null locations cache, so the returned items get no Locations list assigned at
        /// all.
        /// </summary>
        public List<MyobCacheItem> GetAllItems(bool activeOnly, string searchText, int startingIndex, int count, out int totalCount, out int allItemsCount)
        {
            return this.GetAllItems(activeOnly, searchText, null, startingIndex, count, out totalCount, out allItemsCount);
        }

        /// <summary>
        /// totalCount is the number of matches before paging. allItemsCount is every cached row,
        /// whatever the filters.
        /// </summary>
        public List<MyobCacheItem> GetAllItems(bool activeOnly, string searchText, ItemLocationsCache itemLocationsCache, int startingIndex, int count, out int totalCount, out int allItemsCount)
        {
            try
            {
                List<MyobCacheItemLocation> itemLocations = null;
                if(itemLocationsCache != null)
                {
                    // The full location list is fetched once here and reused for every item,
                    // instead of once per item.
                    itemLocations = itemLocationsCache.GetAllItemLocations();
                }

                List<MyobCacheItem> matchedItems = new List<MyobCacheItem>();

                foreach (DataRow row in this.CacheTable.Rows)
                {
                    MyobCacheItem newItem = this.BuildFromRow(row);

                    bool itemMatches = true;
                    // The inactive check runs first, so an excluded inactive item is never
                    // searched. The search is a case-insensitive substring test on the name, then
                    // the number; the description is not searched.
                    if (activeOnly && newItem.IsInactive)
                    {
                        itemMatches = false;
                    }
                    else if (!string.IsNullOrEmpty(searchText))
                    {
                        bool foundSearchText = false;
                        if (!string.IsNullOrEmpty(newItem.ItemName) && newItem.ItemName.ToLower().Contains(searchText.ToLower()))
                        {
                            foundSearchText = true;
                        }
                        else if (!string.IsNullOrEmpty(newItem.ItemNumber) && newItem.ItemNumber.ToLower().Contains(searchText.ToLower()))
                        {
                            foundSearchText = true;
                        }

                        if (!foundSearchText)
                        {
                            itemMatches = false;
                        }
                    }

                    if (itemMatches)
                    {
                        if(itemLocationsCache != null)
                        {
                            // This scans the whole location list once for each matched item.
                            newItem.Locations = itemLocations.Where(itemLocation => itemLocation.ItemID == newItem.ItemID).ToList();
                            
                            // An item with no location rows gets a single entry with LocationID 1
                            // that copies the item's own quantities. So whenever a locations cache
                            // is given, every returned item has at least one location.
                            if(!newItem.Locations.Any())
                            {
                                newItem.Locations.Add(new MyobCacheItemLocation
                                {
                                    LocationID = 1,
                                    ItemID = newItem.ItemID,
                                    QuantityOnHand = newItem.QuantityOnHand,
                                    SellOnOrder = newItem.SellOnOrder,
                                    PurchaseOnOrder = newItem.PurchaseOnOrder
                                });
                            }
                        }
                        matchedItems.Add(newItem);
                    }
                }

                allItemsCount = this.CacheTable.Rows.Count;
                totalCount = matchedItems.Count;

                // With 5 matches, a startingIndex of 7 returns empty here. A startingIndex of
                // exactly 5 passes this check, and Skip then yields an empty page anyway.
                if(startingIndex > matchedItems.Count)
                {
                    return new List<MyobCacheItem>();
                }
                return matchedItems.Skip(startingIndex).Take(count).ToList();
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to return all the Items from the MYOB cache", ex);
            }
        }

        public string GetItemNumberName(int itemID)
        {
            try
            {
                // Rows whose ItemID is null are skipped, and null is returned when no row matches.
                // A DBNull ItemNumberName makes the string cast throw, which surfaces as the
                // wrapped exception below.
                return this.CacheTable.Rows.Cast<DataRow>().Where(row => row["ItemID"] != DBNull.Value && (int)row["ItemID"] == itemID).Select(row => (string) row["ItemNumberName"]).FirstOrDefault();
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("Failed to retrieve the ItemNumberName for the item ID: {0}", itemID), ex);
            }
        }

        /// <summary>
        /// For the flag columns, only the exact string "Y" maps to true; any other value maps to
        /// false.
        /// </summary>
        private MyobCacheItem BuildFromRow(DataRow row)
        {
            return new MyobCacheItem
            {
                ItemID = DataHelper.RowValue<int>(row, "ItemID"),
                ItemName = DataHelper.RowValue<string>(row, "ItemName"),
                ItemNumber = DataHelper.RowValue<string>(row, "ItemNumber"),
                ItemDescription = DataHelper.RowValue<string>(row, "ItemDescription"),
                UseDescription = (DataHelper.RowValue<string>(row, "UseDescription") == "Y"),
                SellOnOrder = DataHelper.RowValue<double>(row, "SellOnOrder"),
                PurchaseOnOrder = DataHelper.RowValue<double>(row, "PurchaseOnOrder"),
                QuantityOnHand = DataHelper.RowValue<double>(row, "QuantityOnHand"),
                BaseSellingPrice = DataHelper.RowValue<double>(row, "BaseSellingPrice"),
                SellTaxCodeID = DataHelper.RowValue<int>(row, "SellTaxCodeID"),
                ItemNumberName = DataHelper.RowValue<string>(row, "ItemNumberName"),
                IsInactive = DataHelper.RowValue<string>(row, "IsInactive") == "Y",
                PriceIsInclusive = DataHelper.RowValue<string>(row, "PriceIsInclusive") == "Y",
                IsInventoried = DataHelper.RowValue<string>(row, "ItemIsInventoried") == "Y",
                IsItemSold = DataHelper.RowValue<string>(row, "ItemIsSold") == "Y",
            };
        }
    }
}
