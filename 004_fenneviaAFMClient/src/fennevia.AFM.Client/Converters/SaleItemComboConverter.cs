/*
 * Maps lookup keys to cached records and back for combo boxes, with the ConverterParameter naming
 * which of six caches to use. Convert turns a key string, or an int for accounts, into the first
 * matching cached record, and ConvertBack reads that key off the selected record. A value of
 * another type, a missing or unknown parameter, an unset cache and any exception all return the
 * input unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client.Converters
{
    /// <summary>
    /// Converter for sale item combo boxes that can accept both strings and objects
    /// </summary>
    [ValueConversion(typeof(object), typeof(object))]
    public class SaleItemComboConverter : IValueConverter
    {
        /// <summary>
        /// Cache data for lookups
        /// </summary>
        public ObservableCollection<MyobCacheItem> CacheItems { get; set; }
        /// <summary>
        /// Each cache is assigned from outside the converter. Until a cache is assigned, lookups
        /// for that kind pass values through. Because the query runs on each call, later changes to
        /// a collection's contents are seen at the next conversion.
        /// </summary>
        public ObservableCollection<MyobCacheActivity> CacheActivities { get; set; }
        public ObservableCollection<MyobCacheLocation> CacheLocations { get; set; }
        public ObservableCollection<MyobCacheJob> CacheJobs { get; set; }
        public ObservableCollection<MyobCacheTaxCode> CacheTaxCodes { get; set; }
        public ObservableCollection<MyobCacheAccount> CacheAccounts { get; set; }

        /// <summary>
        /// Convert from source (string or object) to object
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A non-string parameter, including none at all, leaves the value as it is.
                if (!(parameter is string parameterType))
                    return value;

                switch (parameterType)
                {
                    case "item":
                        if (CacheItems == null) return value;
                        // Compares with string equality, which is exact and case-sensitive. No
                        // match gives null from FirstOrDefault, and a record passed in is returned
                        // untouched. Example: parameter "job" with value "J100" returns the first
                        // cached job whose JobNumber is "J100".
                        return value is string itemNumber 
                            ? CacheItems.Where(item => item.ItemNumber == itemNumber).FirstOrDefault() 
                            : value;
                    
                    case "activity":
                        if (CacheActivities == null) return value;
                        return value is string activityNumber 
                            ? CacheActivities.Where(activity => activity.ActivityNumber == activityNumber).FirstOrDefault() 
                            : value;
                    
                    case "location":
                        if (CacheLocations == null) return value;
                        return value is string locationIdentification 
                            ? CacheLocations.Where(location => location.LocationIdentification == locationIdentification).FirstOrDefault() 
                            : value;
                    
                    case "job":
                        if (CacheJobs == null) return value;
                        return value is string jobNumber 
                            ? CacheJobs.Where(job => job.JobNumber == jobNumber).FirstOrDefault() 
                            : value;
                    
                    case "taxcode":
                        if (CacheTaxCodes == null) return value;
                        return value is string taxCodeText 
                            ? CacheTaxCodes.Where(taxCode => taxCode.TaxCode == taxCodeText).FirstOrDefault() 
                            : value;
                    
                    case "account":
                        if (CacheAccounts == null) return value;
                        // Accounts are keyed on an int, so a string account number is not looked
                        // up and comes back as the string.
                        return value is int accountNumber 
                            ? CacheAccounts.Where(account => account.AccountNumberInt == accountNumber).FirstOrDefault() 
                            : value;
                }
                // Parameter text that matches no case label, including a different letter case
                // such as "Item", falls through to here.
                return value;
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Convert back from object to source type
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!(parameter is string parameterType))
                    return value;

                // Uses the same lowercase labels as Convert. A record of the expected type yields
                // its key; anything else, including null from a failed lookup, is returned
                // unchanged.
                switch (parameterType)
                {
                    case "item":
                        if (value is MyobCacheItem item) return item.ItemNumber;
                        break;
                    case "activity":
                        if (value is MyobCacheActivity activity) return activity.ActivityNumber;
                        break;
                    case "location":
                        if (value is MyobCacheLocation location) return location.LocationIdentification;
                        break;
                    case "job":
                        if (value is MyobCacheJob job) return job.JobNumber;
                        break;
                    case "taxcode":
                        if (value is MyobCacheTaxCode taxCode) return taxCode.TaxCode;
                        break;
                    case "account":
                        if (value is MyobCacheAccount account) return account.AccountNumberInt;
                        break;
                }
                return value;
            }
            catch
            {
                return value;
            }
        }
    }
}
