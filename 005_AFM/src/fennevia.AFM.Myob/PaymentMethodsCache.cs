/*
 * Exposes the payment methods table as a cache. CacheSQL supplies the query for ID, name and type
 * ordered by name, and GetAllPaymentMethods turns each row of the inherited CacheTable into a
 * MyobCachePaymentMethod.
 */
using System.Collections.Generic;
using fennevia.AFM.Shared;
using System.Data;

namespace fennevia.AFM.Myob
{
    public class PaymentMethodsCache : TableCache
    {
        public PaymentMethodsCache(bool is2011Connection) : base(is2011Connection)
        {

        }

        /// <summary>
        /// A new list is built on each call in CacheTable's row order; an empty table gives an
        /// empty list.
        /// </summary>
        public List<MyobCachePaymentMethod> GetAllPaymentMethods()
        {
            List<MyobCachePaymentMethod> cachePaymentMethods = new List<MyobCachePaymentMethod>();

            foreach (DataRow row in CacheTable.Rows)
            {
                cachePaymentMethods.Add(BuildFromRow(row));
            }

            return cachePaymentMethods;
        }

        private MyobCachePaymentMethod BuildFromRow(DataRow row)
        {
            return new MyobCachePaymentMethod()
            {
                PaymentMethodID = DataHelper.RowValue<int>(row, "PaymentMethodID"),
                PaymentMethod = DataHelper.RowValue<string>(row, "PaymentMethod"),
                MethodType = DataHelper.RowValue<string>(row, "MethodType")
            };
        }

        public override string CacheSQL
        {
            get
            {
                return "SELECT PaymentMethodID, PaymentMethod, MethodType FROM PaymentMethods ORDER BY PaymentMethod";
            }
        }
    }
}
