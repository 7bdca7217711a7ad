/*
 * Holds the MYOB tax codes with their rates and thresholds and works out tax amounts from them.
 * GetTaxValue chooses a rule by code: most codes apply their own percentage above any threshold,
 * GW adds the WEG and WET rates together, and LCT combines the GST and LCT rates, partly through
 * GetLCGTaxValues. The GetTaxInclusiveValue overloads only gross up an exclusive amount by a
 * code's rate, without thresholds. Each lookup scans the cached rows and takes the first matching
 * code, and failures are rethrown wrapped with the code involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace fennevia.AFM.Myob
{
    public class TaxCodesCache : TableCache
    {
        public TaxCodesCache(bool is2011Connection)
            : base(is2011Connection)
        {

        }

        public override string CacheSQL
        {
            get
            {
                // The query sorts by TaxCode, which sets the order of GetAllTaxCodes.
                return @"SELECT TaxCodeID, TaxCode, TaxCodeTypeID, TaxCodeDescription, TaxPercentageRate, TaxThreshold FROM TaxCodes ORDER BY TaxCode";
            }
        }

        /// <summary>
        /// Returns the tax portion of value for taxCode, or 0 when the code is not cached or the
        /// rate it ends up using is not above zero. taxInclusive says whether value already
        /// contains the tax.
        /// </summary>
        public double GetTaxValue(double value, bool taxInclusive, String taxCode)
        {
            try
            {
                Shared.MyobCacheTaxCode tax = GetTaxCodeInfo(taxCode);
                if (tax != null)
                {
                    double taxRate = 0;

                    // Special case for inclusive amounts under the type C codes LCG and GW. LCG
                    // gives 0 here, and GW uses the WEG and WET rates added together; for example,
                    // rates of 10 and 29 give 39, and the general steps below then apply that
                    // rate.
                    if (taxInclusive == true && tax.TaxCodeTypeID == "C" && (tax.TaxCode == "LCG" || tax.TaxCode == "GW"))
                    {
                        if (tax.TaxCode == "LCG")
                            return 0;

                        //get the WEG tax code
                        Shared.MyobCacheTaxCode WEGTax = GetTaxCodeInfo("WEG");
                        Shared.MyobCacheTaxCode WETTax = GetTaxCodeInfo("WET");
                        // If either WEG or WET is not cached, the rate stays 0 and the method
                        // returns 0.
                        if (WEGTax != null && WETTax != null)
                        {
                            taxRate = WEGTax.TaxPercentageRate + WETTax.TaxPercentageRate;
                        }
                        else
                        {
                            //no tax code was found. No tax for this card
                            taxRate = 0;
                        }
                    }
                    else
                    {
                        //get LCG tax values for the LCT tax code
                        if (tax.TaxCode == "LCT")
                        {
                            // Example: value 1000, GST 10, threshold 100, LCT rate 33. That gives
                            // 1000 * 1.1 = 1100, minus 100 = 1000, divided by 1.1 = 909.09, times
                            // 0.33 = 300.00. Math.Max returns 0 for amounts under the threshold.
                            if (!taxInclusive) //a tax exclusive value: the GST inclusive value (- threshold) / (1 + GST%) * LCT %
                            {
                                double GSTRate = GetTaxCodeInfo("GST").TaxPercentageRate / 100;
                                return Math.Round(Math.Max(value * (1 + GSTRate) - tax.TaxThreshold, 0) / (1 + GSTRate) * tax.TaxPercentageRate / 100, 2);
                            }
                            // Inclusive LCT amounts are handled by GetLCGTaxValues, which throws
                            // if GST or LCT is not cached.
                            Dictionary<String, double> LCGValues = GetLCGTaxValues(value);
                            return LCGValues["LCT"];
                        }

                        taxRate = tax.TaxPercentageRate;
                    }

                    if (taxRate > 0)
                    {
                        taxRate /= 100;
                        double difference = value;

                        // The threshold is subtracted before tax is applied, so value 150 with a
                        // threshold of 50 taxes only 100. At or below the threshold the result is
                        // 0.
                        if (tax.TaxThreshold > 0)
                        {
                            difference -= tax.TaxThreshold;
                        }
                        if (difference <= 0)
                            return 0;

                        // Inclusive amounts return the tax part of the amount over the threshold;
                        // for example, 110 at 10% gives 110 - 100 = 10. Exclusive amounts return
                        // that amount times the rate, so 100 at 10% gives 10. Unlike the LCT
                        // branch, neither result is rounded.
                        if (taxInclusive == true)
                        {
                            double taxExclusiveValue = 0;
                            taxExclusiveValue = difference / (1 + taxRate);
                            return (difference - taxExclusiveValue);
                        }
                        else
                            return (difference * taxRate);
                    }
                    else
                        return 0;
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxInclusiveValue: Failed to return the tax inclusive value for tax code: " + taxCode, ex);
            }
        }

        /// <summary>
        /// Splits a tax-inclusive amount into its GST and LCT parts, returned under the keys GST
        /// and LCT. Throws if either code is missing from the cache.
        /// </summary>
        public Dictionary<String, double> GetLCGTaxValues(double value)
        {
            try
            {
                Shared.MyobCacheTaxCode GSTTax = GetTaxCodeInfo("GST");
                Shared.MyobCacheTaxCode LCGTax = GetTaxCodeInfo("LCT");
                if (GSTTax == null || LCGTax == null)
                {
                    throw new Exception("Either the GST or LCT tax codes could not be found. LCG cannot be calculated");
                }

                double LCGThreshold = LCGTax.TaxThreshold;
                double GSTRate = GSTTax.TaxPercentageRate;
                double LCGRate = LCGTax.TaxPercentageRate;

                // Example: value 1000, threshold 0, GST 10, LCT 33. 1000 / 1.43 = 699.30, and LCT
                // = round(699.30 * 0.33, 2) = 230.77. GST is one eleventh of the rest, (1000 -
                // 230.77) / 11 = 69.93, and it is not rounded.
                double amountWithoutLCG = Math.Max(value - LCGThreshold, 0) / (1 + (GSTRate + LCGRate) / 100);
                double LCGTaxValue = Math.Round((amountWithoutLCG * (LCGRate / 100)), 2);
                double GSTTaxValue = ((value - LCGTaxValue) * (1 / 11d));

                return new Dictionary<String, double>() { { "GST", GSTTaxValue }, { "LCT", LCGTaxValue } };
            }
            catch (Exception ex)
            {
                throw new Exception("GetLCGTaxValues: Failed to calculate the LCG tax value from a tax inclusive amount", ex);
            }
        }

        /// <summary>
        /// Grosses up an exclusive amount using the first cached row with this TaxCode, with no
        /// threshold applied; for example, 100 at 10 gives 110. An inclusive amount is returned
        /// unchanged. If no row matches, FirstOrDefault gives 0 and value comes back unchanged.
        /// </summary>
        public double GetTaxInclusiveValue(double value, bool taxInclusive, String taxCode)
        {
            try
            {
                if (taxInclusive == true)
                    return value;

                // The direct double unboxing throws if TaxPercentageRate holds null or another
                // type, and that error is wrapped below.
                double taxRate = (from row in CacheTable.Rows.Cast<DataRow>()
                                    where row["TaxCode"] != null && row["TaxCode"] != DBNull.Value && row["TaxCode"] is String && (String)row["TaxCode"] == taxCode
                                    select (double)row["TaxPercentageRate"]).FirstOrDefault();
                if (taxRate > 0)
                {
                    taxRate /= 100;

                    return (value + (value * taxRate));
                }
                else
                    return value;
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxInclusiveValue: Failed to return the tax inclusive value for tax code: " + taxCode, ex);
            }
        }

        /// <summary>
        /// Works the same way as the string overload but matches on TaxCodeID.
        /// </summary>
        public double GetTaxInclusiveValue(double value, bool taxInclusive, int taxCodeID)
        {
            try
            {
                if (taxInclusive == true)
                    return value;

                double taxRate = (from row in CacheTable.Rows.Cast<DataRow>()
                                  where row["TaxCodeID"] != null && row["TaxCodeID"] != DBNull.Value && row["TaxCodeID"] is int && (int)(row["TaxCodeID"]) == taxCodeID
                                  select (double)row["TaxPercentageRate"]).FirstOrDefault();
                if (taxRate > 0)
                {
                    taxRate /= 100;

                    return (value + (value * taxRate));
                }
                else
                    return value;
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxInclusiveValue: Failed to return the tax inclusive value for tax code ID: " + taxCodeID, ex);
            }
        }
        
        /// <summary>
        /// Returns the TaxCode text for an ID, or null when no cached row has that ID.
        /// </summary>
        public String GetTaxCode(int taxCodeID)
        {
            try
            {
                                return (from row in CacheTable.Rows.Cast<DataRow>()
                                     where row["TaxCodeID"] != null && row["TaxCodeID"] != DBNull.Value && row["TaxCodeID"] is int && (int)(row["TaxCodeID"]) == taxCodeID
                                     select (String)row["TaxCode"]).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxCode: Failed to return the tax code for tax code ID: " + taxCodeID, ex);
            }
        }

        /// <summary>
        /// Finds the first cached row whose TaxCode equals taxCode exactly, case-sensitive, and
        /// builds it into a tax code object; returns null when none matches. GetTaxValue and
        /// GetLCGTaxValues do all their code lookups through this method.
        /// </summary>
        private Shared.MyobCacheTaxCode GetTaxCodeInfo(String taxCode)
        {
            try
            {
                DataRow row = (from taxCodeRow in CacheTable.Rows.Cast<DataRow>()
                              where taxCodeRow["TaxCode"] != null && taxCodeRow["TaxCode"] != DBNull.Value && taxCodeRow["TaxCode"] is String && (String)taxCodeRow["TaxCode"] == taxCode
                              select taxCodeRow).FirstOrDefault();
                if (row != null)
                {
                    return BuildFromRow(row);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxCodeInfo: Failed to return the tax code info for tax code: " + taxCode, ex);
            }
        }

        #region Get Methods

        /// <summary>
        /// Returns one tax code per cached row, in TaxCode order.
        /// </summary>
        public List<Shared.MyobCacheTaxCode> GetAllTaxCodes()
        {
            List<Shared.MyobCacheTaxCode> list = new List<Shared.MyobCacheTaxCode>();
            foreach (DataRow row in CacheTable.Rows)
            {
                list.Add(BuildFromRow(row));
            }
            return list;
        }

        private Shared.MyobCacheTaxCode BuildFromRow(DataRow row)
        {
            Shared.MyobCacheTaxCode code = new Shared.MyobCacheTaxCode();
            code.TaxCodeID = Shared.DataHelper.RowValue<int>(row, "TaxCodeID");
            code.TaxCode = Shared.DataHelper.RowValue<string>(row, "TaxCode");
            code.TaxCodeDescription = Shared.DataHelper.RowValue<string>(row, "TaxCodeDescription");
            code.TaxPercentageRate = Shared.DataHelper.RowValue<double>(row, "TaxPercentageRate");
            code.TaxCodeTypeID = Shared.DataHelper.RowValue<string>(row, "TaxCodeTypeID");
            code.TaxThreshold = Shared.DataHelper.RowValue<double>(row, "TaxThreshold");
            return code;
        }

        #endregion
    }
}
