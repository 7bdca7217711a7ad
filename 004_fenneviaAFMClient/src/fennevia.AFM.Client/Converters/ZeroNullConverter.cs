/*
 * Formats a double as text with a fixed number of decimals and parses edited text back to a
 * double. Non-double input gives an empty string, and empty, non-numeric or non-string text gives
 * 0.
 */
using System;
using System.Windows.Data;

namespace fennevia.AFM.Client.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class ZeroNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is double)
                {
                    // Only a boxed int parameter selects the decimal count. A ConverterParameter
                    // written as a XAML attribute arrives as a string and falls to the two-decimal
                    // default.
                    if (parameter is int decimalCount)
                    {
                        if (decimalCount > 0)
                        {
                            // Example: decimalCount 3 builds "{0:0.000}", so 1.5 becomes "1.500".
                            // string.Format uses the current culture, not the culture argument.
                            string format = $"{{0:0.{new string('0', decimalCount)}}}";
                            return string.Format(format, (double)value);
                        }
                        else
                            return string.Format("{0:0}", (double)value);
                    }
                    else
                        return string.Format("{0:0.00}", (double)value);
                }
                else
                    return "";
            }
            catch
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is string)
                {
                    string s = (string)value;

                    if (string.IsNullOrEmpty(s))
                    {
                        return 0d;
                    }
                    else
                    {
                        // Keep only the first decimal point
                        int p = s.IndexOf('.');

                        if (p >= 0)
                        {
                            // Dropping every dot and reinserting one at the first dot's index
                            // leaves the leading digits in place, so "1.2.3" becomes "123" and
                            // then "1.23".
                            s = s.Replace(".", "");
                            s = s.Insert(p, ".");
                        }

                        // Parse 
                        double result = 0;

                        // TryParse also uses the current culture, and a failed parse gives 0
                        // rather than an error.
                        if (double.TryParse(s, out result))
                            return result;
                        else
                            return 0d;
                    }
                }
                else
                    return 0d;
            }
            catch
            {
                return 0d;
            }
        }
    }
}
