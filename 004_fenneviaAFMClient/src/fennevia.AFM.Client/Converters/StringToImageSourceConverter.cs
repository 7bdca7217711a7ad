/*
 * Turns a resource path string into an ImageSource by making it an application pack URI and
 * parsing it with ImageSourceConverter. Null, empty or non-string input, and any parse or load
 * failure, give null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace fennevia.AFM.Client.Converters
{
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class StringToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ImageSourceConverter imageSourceConverter = new ImageSourceConverter();

                if (value is string && !string.IsNullOrEmpty((string)value))
                {
                    string s = (string)value;
                    // A component URI that names another assembly is rewritten to name this
                    // client's assembly instead.
                    if (s.StartsWith("pack://application:,,,/PelneRex.Resonance.Client;component"))
                        s = s.Replace("pack://application:,,,/PelneRex.Resonance.Client;component", "pack://application:,,,/fennevia.AFM.Client;component");

                    if (!s.StartsWith("pack://application:,,,"))
                        s = s.Insert(0, "pack://application:,,,");

                    return (ImageSource)imageSourceConverter.ConvertFromString(s);
                }
            }
            catch
            {
            }

            // Exceptions are swallowed, so a bad path shows no image instead of failing the
            // binding.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
