/*
 * Loads the active activities into the inherited cache table and maps each row to an activity
 * object. The query also builds a combined "number (name)" column. The table stays empty until
 * TableCache.Refresh runs the query, so GetAllActivities returns an empty list before that.
 */
using System;
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class ActivitiesCache : TableCache
    {
        public ActivitiesCache(bool is2011Connection)
            : base(is2011Connection)
        {
        }

        public override String CacheSQL
        {
            // Inactive activities are excluded and rows come back sorted by ActivityNumber;
            // GetAllActivities keeps that order.
            get { return "SELECT ActivityID, ActivityNumber, ActivityName, TaxCodeID, [ActivityNumber]+' ('+[ActivityName]+')' as ActivityNumberName FROM Activities WHERE IsInactive='N' ORDER BY ActivityNumber"; }
        }

        public List<MyobCacheActivity> GetAllActivities()
        {
            List<MyobCacheActivity> lstActivities = new List<MyobCacheActivity>();

            foreach (DataRow row in CacheTable.Rows)
            {
                lstActivities.Add(BuildFromRow(row));
            }

            return lstActivities;
        }

        private MyobCacheActivity BuildFromRow(DataRow row)
        {
            // These column names must match the names and aliases in CacheSQL. Unlike accounts, no
            // numeric form of the activity number is derived.
            MyobCacheActivity activity = new MyobCacheActivity
                                            {
                                                ActivityID = DataHelper.RowValue<int>(row, "ActivityID"),
                                                ActivityNumber = DataHelper.RowValue<String>(row, "ActivityNumber"),
                                                ActivityName = DataHelper.RowValue<String>(row, "ActivityName"),
                                                TaxCodeID = DataHelper.RowValue<int>(row, "TaxCodeID"),
                                                ActivityNumberName = DataHelper.RowValue<String>(row, "ActivityNumberName")
                                            };

            return activity;
        }

    }
}
