/*
 * Caches the active cost centres and maps each row to a cost-centre object. The connection flag
 * given at construction decides which table is queried. Both query forms return the same column
 * names, so one mapping works for either. Nothing is loaded until TableCache.Refresh runs
 * CacheSQL, so GetAllCostCentres returns an empty list before that.
 */
using System;
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class CostCentresCache : TableCache
    {
        public CostCentresCache(bool is2011Connection)
            : base(is2011Connection)
        {
        }

        public override String CacheSQL
        {
            // The flag is set once in the constructor, so the query is the same for the life of
            // the cache.
            get
            {
                // With the 2011 flag set, the query reads the Categories table and aliases its
                // columns to the CostCentre names. This lets BuildFromRow read "CostCentreID",
                // "CostCentreIdentification" and the other columns unchanged.
                if (Is2011Connection == true)
                {
                    return "SELECT CategoryID as CostCentreID, CategoryIdentification as CostCentreIdentification, CategoryName as CostCentreName, [CategoryIdentification]+' ('+[CategoryName]+')' as CostCentreIdentName FROM Categories WHERE IsInactive='N' ORDER BY CategoryIdentification";
                }
                else
                {
                    return "SELECT CostCentreID, CostCentreIdentification, CostCentreName, [CostCentreIdentification]+' ('+[CostCentreName]+')' as CostCentreIdentName FROM CostCentres WHERE IsInactive='N' ORDER BY CostCentreIdentification";
                }
            }
        }

        /// <summary>
        /// A fresh list is built from the current table on every call, keeping the ORDER BY
        /// sequence of the query.
        /// </summary>
        public List<MyobCacheCostCentre> GetAllCostCentres()
        {
            List<MyobCacheCostCentre> lstCostCentres = new List<MyobCacheCostCentre>();

            foreach (DataRow row in CacheTable.Rows)
            {
                lstCostCentres.Add(BuildFromRow(row));
            }

            return lstCostCentres;
        }

        private MyobCacheCostCentre BuildFromRow(DataRow row)
        {
            // The column names read here must match the aliases produced by both branches of
            // CacheSQL. Renaming one side breaks the lookup for that schema.
            MyobCacheCostCentre cstCentre = new MyobCacheCostCentre
                                                {
                                                    CostCentreID = DataHelper.RowValue<int>(row, "CostCentreID"),
                                                    CostCentreIdentifcation = DataHelper.RowValue<String>(row, "CostCentreIdentification"),
                                                    CostCentreName = DataHelper.RowValue<String>(row, "CostCentreName"),
                                                    CostCentreIdentName = DataHelper.RowValue<String>(row, "CostCentreIdentName")
                                                };

            return cstCentre;
        }

    }
}
