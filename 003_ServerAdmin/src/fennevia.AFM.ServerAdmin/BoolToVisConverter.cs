/*
 * Converts a bool to Visibility for WPF bindings and back again. True gives Visible and false
 * gives Collapsed, and a string parameter of invert, in any case, flips the mapping in both
 * directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace fennevia.AFM.ServerAdmin
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisConverter : IValueConverter 
    { 
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        { 
            if (targetType != typeof(Visibility)) 
                throw new InvalidOperationException("The target must be a Visibility"); 

            bool b; 

            // The value is cast straight to bool, so a null or non-bool input throws instead of
            // converting.
            if (parameter is string && (parameter as string).ToLower() == "invert") 
                b = !(bool)value; 
            else  
                b = (bool)value; 

            return b ? Visibility.Visible : Visibility.Collapsed; 
        } 

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        { 
            if (targetType != typeof(bool)) 
                throw new InvalidOperationException("The target must be a bool"); 

            bool b; 

            if (parameter is string && (parameter as string).ToLower() == "invert") 
                b = false; 
            else 
                b = true; 

            // Hidden is treated the same as Collapsed: both return the opposite of the Visible
            // result, which is false, or true when inverted.
            return ((Visibility)value == Visibility.Visible) ? b : !b; 
        } 
    } 
}
