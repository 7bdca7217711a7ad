/*
 * Supplies the TableCache base with a query over the CustomLists table and turns every row of the
 * inherited CacheTable into a MyobCacheCustomList on request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class CustomListsCache : TableCache
    {
        public CustomListsCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                return "SELECT CustomListID, CustomListText, CustomListNumber FROM CustomLists";
            }
        }

        /// <summary>
        /// Builds one object per cached row in table order. An empty cache gives an empty list. A
        /// failure on any row is rethrown wrapped, so the caller never gets a partial list.
        /// </summary>
        public List<MyobCacheCustomList> GetAllCustomLists()
        {
            try
            {
                List<MyobCacheCustomList> lists = new List<MyobCacheCustomList>();

                foreach (DataRow row in this.CacheTable.Rows)
                {
                    MyobCacheCustomList list = BuildFromRow(row);
                    lists.Add(list);
                }

                return lists;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to return all the CustomLists from the MYOB cache", ex);
            }
        }

        /// <summary>
        /// The ID is read as int, the text as string and CustomListNumber as short through
        /// DataHelper.RowValue, matching the three columns named in CacheSQL.
        /// </summary>
        private MyobCacheCustomList BuildFromRow(DataRow row)
        {
            return new MyobCacheCustomList
            {
                CustomListID = DataHelper.RowValue<int>(row, "CustomListID"),
                CustomListText = DataHelper.RowValue<string>(row, "CustomListText"),
                CustomListNumber = DataHelper.RowValue<short>(row, "CustomListNumber"),
            };
        }
    }
}
