/*
 * Exposes the MYOB shipping methods as a cached table of ID and name pairs. Each cached row is
 * turned into a shipping method object, with both columns read through DataHelper.RowValue.
 */
using System.Collections.Generic;
using System.Data;

namespace fennevia.AFM.Myob
{
    public class ShippingMethodsCache : TableCache
    {
        public ShippingMethodsCache(bool is2011Connection)
            : base(is2011Connection)
        {

        }

        /// <summary>
        /// The query sorts by ShippingMethod, so the cached rows, and therefore
        /// GetAllShippingMethods, list the methods in name order.
        /// </summary>
        public override string CacheSQL
        {
            get
            {
                return @"SELECT ShippingMethodID, ShippingMethod FROM ShippingMethods ORDER BY ShippingMethod";
            }
        }

        /// <summary>
        /// Builds a new list on every call, one entry per cached row, so a caller can change the
        /// list without touching the cache.
        /// </summary>
        public List<Shared.MyobCacheShippingMethod> GetAllShippingMethods()
        {
            List<Shared.MyobCacheShippingMethod> list = new List<Shared.MyobCacheShippingMethod>();
            foreach (DataRow row in CacheTable.Rows)
            {
                list.Add(BuildFromRow(row));
            }
            return list;
        }

        private Shared.MyobCacheShippingMethod BuildFromRow(DataRow row)
        {
            Shared.MyobCacheShippingMethod method = new Shared.MyobCacheShippingMethod();
            method.ShippingMethodID = Shared.DataHelper.RowValue<int>(row, "ShippingMethodID");
            method.ShippingMethod = Shared.DataHelper.RowValue<string>(row, "ShippingMethod");

            return method;
        }
    }
}
