/*
 * Loads the active accounts into the inherited cache table and turns each cached row into an
 * account object. The query also builds a combined "number (name)" display column. Refresh from
 * TableCache must run first to fill the table. Before that, CacheTable is the empty table made in
 * the base constructor, so GetAllAccounts returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class AccountsCache : TableCache
    {
        public AccountsCache(bool is2011Connection)
            : base(is2011Connection)
        {
        }

        public override String CacheSQL
        {
            // Inactive accounts are left out and rows are sorted by AccountNumber, so
            // GetAllAccounts returns them in that order.
            get { return "SELECT AccountID, AccountNumber, AccountName, TaxCodeID, [AccountNumber]+' ('+[AccountName]+')' as AccountNumberName FROM Accounts WHERE IsInactive='N' ORDER BY AccountNumber"; }
        }

        /// <summary>
        /// Builds a new list on each call from whatever the table holds at that moment, so a later
        /// Refresh does not change lists already returned.
        /// </summary>
        public List<MyobCacheAccount> GetAllAccounts()
        {
            List<MyobCacheAccount> lstAccounts = new List<MyobCacheAccount>();

            foreach (DataRow row in CacheTable.Rows)
            {
                lstAccounts.Add(BuildFromRow(row));
            }

            return lstAccounts;
        }

        private MyobCacheAccount BuildFromRow(DataRow row)
        {
            MyobCacheAccount acct = new MyobCacheAccount();

            acct.AccountID = DataHelper.RowValue<int>(row, "AccountID");
            acct.AccountNumber = DataHelper.RowValue<string>(row, "AccountNumber");
            acct.AccountName = DataHelper.RowValue<string>(row, "AccountName");
            acct.TaxCodeID = DataHelper.RowValue<int>(row, "TaxCodeID");
            acct.AccountNumberName = DataHelper.RowValue<string>(row, "AccountNumberName");

            // Dashes are removed before parsing, so "1-2000" becomes 12000. An empty number, or
            // one that still fails to parse (such as "1-20A0"), leaves AccountNumberInt unset.
            if (String.IsNullOrEmpty(acct.AccountNumber) == false)
            {
                String acctNumber = acct.AccountNumber.Replace("-", "");
                int acctNumberInt = 0;

                if (int.TryParse(acctNumber, out acctNumberInt) == true)
                {
                    acct.AccountNumberInt = acctNumberInt;
                }
            }

            return acct;
        }

    }
}
