/*
 * Caches referral sources and hands them out as MyobCacheReferralSource objects. Both table
 * layouts use the same query, so the constructor's flag does not change what is read.
 */
using System.Collections.Generic;

using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
  public class ReferralSourcesCache : TableCache
  {
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="is2011Connection">Whether the connection uses the 2011 table structure</param>
    public ReferralSourcesCache(bool is2011Connection)
      : base(is2011Connection)
    {
    }
    #endregion

    #region Public Overridden Members
    #region CacheSQL
    public override string CacheSQL
    {
      get
      {
        // GetAllReferralSources keeps row order, so sources come back ordered by Description.
        return "SELECT ReferralSourceID, Description FROM ReferralSources ORDER BY Description";
      }
    }
    #endregion
    #endregion

    #region Public Members
    #region GetAllReferralSources
    public List<MyobCacheReferralSource> GetAllReferralSources()
    {
      List<MyobCacheReferralSource> referralSources = new List<MyobCacheReferralSource>();
      // Each cached row becomes one object, and an empty table gives an empty list rather than
      // null.
      foreach (System.Data.DataRow referralSourceRow in CacheTable.Rows)
      {
        referralSources.Add(BuildFromRow(referralSourceRow));
      }
      return referralSources;
    }
    #endregion
    #endregion

    #region Private Methods
    #region BuildFromRow
    /// <summary>
    /// Maps the two selected columns onto a new referral source.
    /// </summary>
    private MyobCacheReferralSource BuildFromRow(System.Data.DataRow row)
    {
      MyobCacheReferralSource referralSource = new MyobCacheReferralSource();
      referralSource.ReferralSourceID = DataHelper.RowValue<int>(row, "ReferralSourceID");
      referralSource.Description = DataHelper.RowValue<string>(row, "Description");
      return referralSource;
    }
    #endregion
    #endregion
  }
}
