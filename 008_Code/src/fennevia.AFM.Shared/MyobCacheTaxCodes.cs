using System;
using System.Collections.Generic;
using System.Linq;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// Looks up tax codes by code or ID and works out tax amounts. All lookups take the first match
    /// in list order and compare codes case-sensitively.
    /// </summary>
    public class MyobCacheTaxCodes
    {
        #region Properties
        List<MyobCacheTaxCode> TaxCodes { get; set; }
        #endregion // Properties

        #region Constructor
        public MyobCacheTaxCodes(List<MyobCacheTaxCode> taxCodes)
        {
            this.TaxCodes = taxCodes;
        }
        #endregion // Constructor

        #region Methods
        //GetTaxValue: Returns the value of a tax given a taxable value, a tax inclusive flag for the taxable value, and tax code
        public double GetTaxValue(double value, bool taxInclusive, string taxCode)
        {
            try
            {
                MyobCacheTaxCode taxCodeInfo = GetTaxCodeInfo(taxCode);

                if (taxCodeInfo != null)
                {
                    double taxRate;

                    //Local Content Goods has a total tax value of 0
                    if (taxInclusive == true && taxCodeInfo.TaxCodeTypeID == "C" && (taxCodeInfo.TaxCode == "LCG" || taxCodeInfo.TaxCode == "GW"))
                    {
                        if(taxCodeInfo.TaxCode == "LCG")
                        {
                            return 0;
                        }
                        else // Item is GW. The rate is the sum of the WEG and WET rates
                        {
                            //now try and find the WEG and WET taxes
                            MyobCacheTaxCode WEGTax = GetTaxCodeInfo("WEG");
                            MyobCacheTaxCode WETTax = GetTaxCodeInfo("WET");

                            // If either WEG or WET is missing, the rate becomes 0 and the method
                            // returns 0 rather than throwing. Example: WEG 29 and WET 14 give a
                            // 43% rate.
                            if(WEGTax != null && WETTax != null)
                            {
                                taxRate = WEGTax.TaxPercentageRate + WETTax.TaxPercentageRate;
                            }
                            else
                            {
                                taxRate = 0;
                            }
                        }
                    }
                    else if (taxCodeInfo.TaxCode == "LCT") //LCT is calculated differently via a complex function
                    {
                        // Example with GST 10%, threshold 80000, LCT 33% and value 100000: 110000
                        // - 80000 = 30000, then 30000 / 1.1 * 0.33 = 9000.00. A value at or under
                        // the threshold gives 0.
                        if (!taxInclusive) //a tax exclusive value: the GST inclusive value (- threshold) / (1 + GST%) * LCT %
                        {
                            double gstRate = GetTaxCodeInfo("GST").TaxPercentageRate / 100;
                            return Math.Round(Math.Max(value * (1 + gstRate) - taxCodeInfo.TaxThreshold, 0) / (1 + gstRate) * taxCodeInfo.TaxPercentageRate / 100, 2);
                        }
                        // An inclusive LCT amount is split off by GetLCGTaxValues, which needs
                        // both GST and LCT to exist.
                        return GetLCGTaxValues(value)["LCT"];
                    }
                    else
                    {
                        taxRate = taxCodeInfo.TaxPercentageRate; 
                    }

                    // A rate of zero or below gives no tax.
                    if (taxRate > 0)
                    {
                        //Convert the percentage to a decimal value
                        taxRate = taxRate / 100;

                        //Deduct the tax threshold before calculating the tax value
                        double taxableValue = value;

                        // The threshold is deducted only when it is positive. Example: value 150,
                        // threshold 100 and 10% exclusive give 50 * 0.1 = 5.
                        if (taxCodeInfo.TaxThreshold > 0)
                        {
                            taxableValue = taxableValue - taxCodeInfo.TaxThreshold; 
                        }

                        //Anything left over after deducting the tax threshold should be taxed
                        if (taxableValue > 0)
                        {
                            //If the taxable value is tax inclusive, subtract the non-taxable amount from the taxable amount
                            if (taxInclusive)
                            {
                                double nonTaxableValue = 0;

                                // Example at 10% inclusive: 110 / 1.1 = 100, so the tax is 10.
                                nonTaxableValue = taxableValue / (1 + taxRate);

                                return (taxableValue - nonTaxableValue);
                            }
                            else
                            {
                                //Otherwise it is not inclusive, calculate the value directly
                                return (taxableValue * taxRate);
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // This exception is caught below and wrapped again. Callers find this message
                    // as the inner exception.
                    throw new Exception(string.Format("GetTaxValue: Could not find the details for tax code: {0}", taxCode));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("GetTaxValue: Failed to return the tax for value: {0} using tax code: {1}", value, taxCode), ex);
            }
        }

        /// <summary>
        /// Splits a tax inclusive amount into its GST and LCT parts. Both amounts are returned;
        /// only the LCT part is rounded to cents.
        /// </summary>
        public Dictionary<string, double> GetLCGTaxValues(double value)
        {
            try
            {
                //we need to find the local content tax rate.. which depends on the limit and we also need the GST rate to calculate the total 

                MyobCacheTaxCode gstTaxCodeInfo = GetTaxCodeInfo("GST");
                MyobCacheTaxCode lctTaxCodeInfo = GetTaxCodeInfo("LCT"); //Local Content Tax

                if (gstTaxCodeInfo == null || lctTaxCodeInfo == null)
                {
                    throw new Exception("Either the GST or LCT tax codes could not be found. LCG cannot be calculated");
                }

                //the tax value for the LCT tax is the total cost (- threshold) / (1 + GST%) * LCT % . The rounding was determined by testing with the formula they use. 
                double lctTaxValue = Math.Round(Math.Max((value-lctTaxCodeInfo.TaxThreshold),0) / (1+((gstTaxCodeInfo.TaxPercentageRate + lctTaxCodeInfo.TaxPercentageRate)/100)) * lctTaxCodeInfo.TaxPercentageRate/100, 2);

                //we have to back into the GST value
                double gstTaxValue = (value - lctTaxValue) * 1 / 11;

                return new Dictionary<string, double>() { { "GST", gstTaxValue }, { "LCT", lctTaxValue } };
            }
            catch(Exception ex)
            {
                throw new Exception("GetLCGTaxValues: Failed to calculate the LCG tax value from a tax inclusive amount", ex);
            }


        }

        //GetTaxInclusiveValue: Returns a tax inclusive value given a taxable value, a tax inclusive flag for the taxable value, and tax code
        public double GetTaxInclusiveValue(double value, bool taxInclusive, string taxCode)
        {
            try
            {
                if(taxInclusive)
                {
                    return value;
                }

                // An unknown code gives a rate of 0, so the value comes back unchanged instead of
                // throwing. Example: 100 at 10% returns 110.
                var taxRates = from taxCodeInfo in TaxCodes
                                where taxCodeInfo.TaxCode == taxCode
                                select taxCodeInfo.TaxPercentageRate;

                double taxRate = taxRates.FirstOrDefault();

                if (taxRate > 0)
                {
                    //Convert the percentage to a decimal value
                    taxRate = taxRate / 100;

                    return value + (value * taxRate);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxInclusiveValue: Failed to return the tax inclusive value for tax code: " + taxCode, ex);
            }
        }
        /// <summary>
        /// Same rule as the overload above, but the match is made on TaxCodeID.
        /// </summary>
        public double GetTaxInclusiveValue(double value, bool taxInclusive, int taxCodeID)
        {
            try
            {
                if (taxInclusive)
                {
                    return value;
                }

                var taxRates = from taxCodeInfo in TaxCodes
                               where taxCodeInfo.TaxCodeID == taxCodeID
                               select taxCodeInfo.TaxPercentageRate;

                double taxRate = taxRates.FirstOrDefault();

                if (taxRate > 0)
                {
                    //Convert the percentage to a decimal value
                    taxRate = taxRate / 100;

                    return value + (value * taxRate);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxInclusiveValue: Failed to return the tax inclusive value for tax code ID: " + taxCodeID, ex);
            }
        }

        //GetTaxCode: Returns a tax code value given a Tax Code ID
        public string GetTaxCode(int taxCodeID)
        {
            try
            {
                var taxCode = from taxCodeInfo in TaxCodes
                              where taxCodeInfo.TaxCodeID == taxCodeID
                              select taxCodeInfo.TaxCode;

                // Returns null when no entry has this ID.
                return taxCode.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxCode: Failed to return the tax code for tax code ID: " + taxCodeID, ex);
            }
        }

        //GetTaxCodeInfo: Returns taxcode information given a tax code
        public MyobCacheTaxCode GetTaxCodeInfo(string taxCode)
        {
            try
            {
                // Returns null when the code is absent. A null TaxCodes list makes LINQ throw, and
                // that is wrapped below.
                return (from taxCodeInfo in TaxCodes
                        where taxCodeInfo.TaxCode == taxCode
                        select taxCodeInfo).FirstOrDefault<MyobCacheTaxCode>();
            }
            catch (Exception ex)
            {
                throw new Exception("GetTaxCodeInfo: Failed to return the tax code for tax code: " + taxCode, ex);
            }
        }

        //GetDefaultTaxCode: Returns the default tax code from a tax codes dictionary. Prioritises GST > S > First Code
        public string GetDefaultTaxCode()
        {
            try
            {
                // With no list at all, "GST" is assumed.
                if (TaxCodes != null)
                {
                    if (GetTaxCodeInfo("GST") != null)
                    {
                        return "GST";
                    }
                    else if(GetTaxCodeInfo("S") != null)
                    {
                        return "S";
                    }
                    else
                    {
                        // An empty list has no first entry, so this throws and the error is
                        // wrapped below.
                        return TaxCodes.FirstOrDefault().TaxCode;
                    }
                }
                else
                {
                    return "GST";
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to find a default tax code", ex);
            }
        }
        #endregion // Methods
    }
}
