/*
 * Caches the Locations table and returns only active locations. Each comes with a display label
 * that the query builds from its identification and name.
 */
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class LocationsCache : TableCache
    {
        public LocationsCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                // For identification MAIN and name Warehouse, the query yields MAIN (Warehouse) as
                // LocationIdentName.
                return "SELECT LocationID, IsInactive, LocationIdentification, LocationName, [LocationIdentification]+' ('+[LocationName]+')' as LocationIdentName FROM Locations";
            }
        }

        public List<MyobCacheLocation> GetAllActiveLocations()
        {
            List<MyobCacheLocation> locations = new List<MyobCacheLocation>();

            foreach (DataRow row in this.CacheTable.Rows)
            {
                string isInactive = DataHelper.RowValue<string>(row, "IsInactive");
                // Only the exact value N counts as active; Y, null or other text leaves the row
                // out.
                if (isInactive == "N")
                {
                    locations.Add(this.BuildFromRow(row));
                }
            }

            return locations;
        }

        private MyobCacheLocation BuildFromRow(DataRow row)
        {
            MyobCacheLocation location = new MyobCacheLocation();
            location.LocationID = DataHelper.RowValue<int>(row, "LocationID");
            location.LocationName = DataHelper.RowValue<string>(row, "LocationName");
            location.LocationIdentification = DataHelper.RowValue<string>(row, "LocationIdentification");
            location.LocationIdentName = DataHelper.RowValue<string>(row, "LocationIdentName");
            string isInactive = DataHelper.RowValue<string>(row, "IsInactive");
            // IsInactive is true only for Y, so every location returned by GetAllActiveLocations
            // has it false.
            location.IsInactive = isInactive == "Y";
            return location;
        }
    }
}
