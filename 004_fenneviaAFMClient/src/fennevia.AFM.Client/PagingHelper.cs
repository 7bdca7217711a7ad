/*
 * Fetches cached item records from the service in pages of PageSize and joins them into one
 * collection. Both methods make a first call at offset 0; if the reported total exceeds one page
 * they keep calling at growing offsets until the offset reaches the total. GetMatchingItems
 * differs only in passing searchText as a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    internal class PagingHelper
    {
        /// <summary>
        /// Page size for every service call; a total of 7000 gives calls at offsets 0, 3000 and
        /// 6000.
        /// </summary>
        const int PageSize = 3000;

        public static ObservableCollection<MyobCacheItem> GetAllItems(ServiceAccess serviceAccess, bool activeOnly, out int allItemsCount)
        {
            try
            {
                int productCount = 0;
                var products = serviceAccess.ServiceClient.GetMyobCacheItems(out productCount, out allItemsCount, activeOnly, null, 0, PageSize);
                if (productCount > PageSize)
                {
                    IEnumerable<MyobCacheItem> pagedResults = products;
                    int skipCount = PageSize;
                    // Each call refreshes productCount, so the loop follows the latest total the
                    // service reports; allItemsCount likewise ends with the last call's value.
                    while (skipCount < productCount)
                    {
                        var pagedProducts = serviceAccess.ServiceClient.GetMyobCacheItems(out productCount, out allItemsCount, activeOnly, null, skipCount, PageSize);
                        pagedResults = pagedResults.Concat(pagedProducts);
                        skipCount += PageSize;
                    }
                    // Concat is lazy; the joined pages are only walked here, when the collection
                    // is built.
                    return new ObservableCollection<MyobCacheItem>(pagedResults);
                }
                // A total of one page or less returns the first call's collection directly.
                return products;
            }
            catch (Exception ex)
            {
                throw new UserException(@"Failed to retrieve a list of all the active Items from MYOB", ex);
            }
        }

        public static ObservableCollection<MyobCacheItem> GetMatchingItems(ServiceAccess serviceAccess, bool activeOnly, string searchText, out int allItemsCount)
        {
            try
            {
                int productCount = 0;
                var products = serviceAccess.ServiceClient.GetMyobCacheItems(out productCount, out allItemsCount, activeOnly, searchText, 0, PageSize);
                if (productCount > PageSize)
                {
                    IEnumerable<MyobCacheItem> pagedResults = products;
                    int skipCount = PageSize;
                    while (skipCount < productCount)
                    {
                        var pagedProducts = serviceAccess.ServiceClient.GetMyobCacheItems(out productCount, out allItemsCount, activeOnly, searchText, skipCount, PageSize);
                        pagedResults = pagedResults.Concat(pagedProducts);
                        skipCount += PageSize;
                    }
                    return new ObservableCollection<MyobCacheItem>(pagedResults);
                }
                return products;
            }
            catch (Exception ex)
            {
                // Failures are wrapped in UserException with the same message in both methods.
                throw new UserException(@"Failed to retrieve a list of all the active Items from MYOB", ex);
            }
        }
    }
}
