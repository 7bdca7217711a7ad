/*
 * Turns rows of the Currency table into objects that format amounts and apply exchange rates. The
 * collection's Refresh runs SELECT * FROM Currency through the connection's ExecuteSQL, builds one
 * currency object per row with Create, and keeps them in CurrencyID order, after which
 * ItemByCurrencyID finds one by its ID. Create must run before ToCurrency, ToLocalAmount or any
 * property getter, since they only read the fields that Create fills.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// This is the MYOB currency object which allows us to convert the
    /// MYOB string provided rate into a custom currency.
    /// </summary>
    public class MyobCurrency
    {
        private enum CurrencyPosition
        {
            CurrencyBeforeNumber,
            CurrencyAfterNumber
        };

        /// <summary>
        /// Where the minus sign goes for a negative amount; NegativeParenthesis adds no sign and
        /// instead wraps the whole formatted text.
        /// </summary>
        private enum NegativeFormat
        {
            NegativeBeforeNumber,
            NegativeAfterNumber,
            NegativeBeforeCurrencySymbol,
            NegativeAfterCurrencySymbol,
            NegativeParenthesis
        };

        private int m_ID;
        private string m_strCurrencyCode;
        private string m_strCurrencyName;
        /// <summary>
        /// The factor that ToLocalAmount multiplies by.
        /// </summary>
        private double m_dblExchangeRate;
        private string m_strCurrencySymbol;
        private string m_strDigitGroupingSymbol;
        private int m_iNumberDigitsInGroup;
        private int m_iDecimalPlaces;
        private string m_strDecimalPlaceSymbol;
        private CurrencyPosition m_eSymbolPosition;
        private NegativeFormat m_eNegativeFormat;
        private bool m_bUseLeadingZero;

        public int ID
        {
            get { return this.m_ID; }
        }

        /// <summary>
        /// Every column is cast directly, so a missing column, a null value or a different column
        /// type fails and is rethrown wrapped; the text settings are compared lower-cased, so
        /// "Before Number" and "before number" both match.
        /// </summary>
        public void Create(DataRow drRow)
        {
            try
            {
                string tempString = null;
                this.m_ID = (int)drRow["CurrencyID"];
                this.m_strCurrencyCode = (string)drRow["CurrencyCode"];
                this.m_strCurrencyName = (string)drRow["CurrencyName"];
                this.m_dblExchangeRate = (double)drRow["ExchangeRate"];
                this.m_strCurrencySymbol = (string)drRow["CurrencySymbol"];
                this.m_strDigitGroupingSymbol = (string)drRow["DigitGroupingSymbol"];
                this.m_iNumberDigitsInGroup = (int)drRow["NumberDigitsInGroup"];
                this.m_iDecimalPlaces = (int)drRow["DecimalPlaces"];
                this.m_strDecimalPlaceSymbol = (string)drRow["DecimalPlaceSymbol"];

                tempString = ((string)drRow["SymbolPosition"]).ToLower();
                switch (tempString)
                {
                    case "before number":
                        this.m_eSymbolPosition = CurrencyPosition.CurrencyBeforeNumber;
                        break;

                    case "after number":
                        this.m_eSymbolPosition = CurrencyPosition.CurrencyAfterNumber;
                        break;

                    // Any unrecognised symbol position is treated as before the number.
                    default:
                        this.m_eSymbolPosition = CurrencyPosition.CurrencyBeforeNumber;
                        break;
                }

                tempString = ((string)drRow["NegativeFormat"]).ToLower();
                switch (tempString)
                {
                    case "before currency symbol":
                        this.m_eNegativeFormat = NegativeFormat.NegativeBeforeCurrencySymbol;
                        break;

                    case "after currency symbol":
                        this.m_eNegativeFormat = NegativeFormat.NegativeAfterCurrencySymbol;
                        break;

                    case "before number":
                        this.m_eNegativeFormat = NegativeFormat.NegativeBeforeNumber;
                        break;

                    case "after number":
                        this.m_eNegativeFormat = NegativeFormat.NegativeAfterNumber;
                        break;

                    case "parenthesis":
                        this.m_eNegativeFormat = NegativeFormat.NegativeParenthesis;
                        break;

                    // Any unrecognised negative format puts the sign before the currency symbol.
                    default:
                        this.m_eNegativeFormat = NegativeFormat.NegativeBeforeCurrencySymbol;
                        break;

                }

                tempString = ((string)drRow["UseLeadingZero"]).ToLower();
                // Only "y", in either case, sets the flag; any other text clears it.
                if (tempString == "y")
                {
                    this.m_bUseLeadingZero = true;
                }
                else
                {
                    this.m_bUseLeadingZero = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create a currency object using the recordset provided.", ex);
            }
        }

        /// <summary>
        /// Formats the absolute value first, then places the sign on either the digits or the
        /// symbol, then places the symbol, and adds parentheses last. For -1234.5 with two decimal
        /// places, symbol $, symbol before number and the sign before the symbol, in a culture
        /// using comma grouping, the digits become 1,234.50, the symbol becomes -$, and the result
        /// is -$1,234.50.
        /// </summary>
        public string ToCurrency(double dblValue)
        {
            try
            {
                string tempString = null;
                string currencySymbol = null;
                bool isNegative = false;
                if (dblValue < 0)
                {
                    isNegative = true;
                    dblValue = Math.Abs(dblValue);
                }
                else
                {
                    isNegative = false;
                }

                // The # before the point suppresses the leading zero, so 0.5 with two decimal
                // places gives .50 rather than 0.50.
                string tempFormatString = string.Format("#,#.{0}", new string('0', this.m_iDecimalPlaces));
                tempString = dblValue.ToString(tempFormatString);
                currencySymbol = this.m_strCurrencySymbol;
                if (isNegative)
                {
                    switch (this.m_eNegativeFormat)
                    {
                        case NegativeFormat.NegativeBeforeNumber:
                            tempString = "-" + tempString;
                            break;

                        case NegativeFormat.NegativeAfterNumber:
                            tempString = tempString + "-";
                            break;

                        case NegativeFormat.NegativeBeforeCurrencySymbol:
                            currencySymbol = "-" + this.m_strCurrencySymbol;
                            break;

                        case NegativeFormat.NegativeAfterCurrencySymbol:
                            currencySymbol = this.m_strCurrencySymbol + "-";
                            break;

                        default:
                            break;
                    }
                }
                switch (this.m_eSymbolPosition)
                {
                    case CurrencyPosition.CurrencyBeforeNumber:
                        tempString = currencySymbol + tempString;
                        break;

                    case CurrencyPosition.CurrencyAfterNumber:
                        tempString = tempString + currencySymbol;
                        break;

                    default:
                        break;
                }

                // Parentheses are added after the symbol so they enclose it as well as the digits,
                // for example ($1,234.50) for the same -1234.5.
                if (isNegative && this.m_eNegativeFormat == NegativeFormat.NegativeParenthesis)
                {
                    // add the wrappers.
                    tempString = "(" + tempString + ")";
                }
                return tempString;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create a currency object using the recordset provided.", ex);
            }
        }

        /// <summary>
        /// Multiplies by the stored rate, so 100 at a rate of 0.8 gives 80.
        /// </summary>
        public double ToLocalAmount(double dblAmount)
        {
            return dblAmount * this.m_dblExchangeRate;
        }

        public string CurrencySymbol
        {
            get
            {
                return this.m_strCurrencySymbol;
            }
        }

        public double ExchangeRate
        {
            get
            {
                return this.m_dblExchangeRate;
            }
        }

        public bool UseLeadingZero
        {
            get
            {
                return this.m_bUseLeadingZero;
            }
        }
    }

    /// <summary>
    /// This class allows us to obtain a collection of Myob currencies.
    /// </summary>
    public class MyobCurrencies : List<MyobCurrency>
    {
        private string m_strMessage;

        /// <summary>
        /// The list is cleared before querying, so a failure part way through leaves only the
        /// currencies added before it; ExecuteSQL leaves the connection open for the caller to
        /// close.
        /// </summary>
        public void Refresh(MyobConnection connection)
        {
            string sql = null;
            // Create the database recordset using the Myob connection object provided
            sql = "SELECT * FROM Currency ORDER BY CurrencyID";
            this.Clear();
            try
            {
                DataTable currencyTable = null;
                currencyTable = connection.ExecuteSQL(sql);
                // Loop around all resulting rows, creating a currency object for each row
                foreach (DataRow drRow in currencyTable.Rows)
                {
                    MyobCurrency newCurrency = new MyobCurrency();
                    newCurrency.Create(drRow);
                    this.Add(newCurrency);
                }
            }
            catch (Exception ex)
            {
                // The message is kept in a field and used both for the log entry and for the
                // wrapping exception.
                m_strMessage = "Load: Failed to load the currencies into the collection";
                fennevia.AFM.Shared.ServerLogging.LogEvent(m_strMessage, ex);
                throw new Exception(m_strMessage, ex);
            }
        }

        /// <summary>
        /// A linear search that returns the first currency with a matching ID, or null when none
        /// matches.
        /// </summary>
        public MyobCurrency ItemByCurrencyID(int currencyID)
        {
            foreach (MyobCurrency objFind in this)
            {
                if (objFind.ID == currencyID)
                {
                    return objFind;
                }
            }
            return null;
        }
    }

}
