/*
 * Lightens or darkens a WPF Color by a factor supplied as the binding's ConverterParameter. It
 * converts the RGB bytes to hue, lightness and saturation, scales only the lightness, and rebuilds
 * RGB, so hue, saturation and alpha carry over. Any value that is not a Color, or any call with no
 * parameter, passes through untouched. For example, pure red (255,0,0) with factor 0.5 has L 0.5,
 * which becomes 0.25, and comes back as (127,0,0).
 */
namespace fennevia.AFM.Client.Converters {
    using System;
    using System.Windows.Data;
    using System.Windows.Media;


    /// <summary>
    /// A converter that takes in values from a slider and outputs a lighter/darker color.
    /// </summary>
    [ValueConversion(typeof(String), typeof(String))]
    public class ColorHLSConverter : IValueConverter {
        private struct HlsColor {
            public double A;
            public double H;
            public double L;
            public double S;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Color && parameter != null) {
                Color rgb = (Color)value;
                HlsColor hlsColor = RgbToHls(rgb);
                // double.Parse uses the current culture and throws FormatException if the
                // parameter text is not a number.
                double factor = double.Parse(parameter.ToString());
                // Only the upper end is capped at 1.0. A factor above 1 lightens the colour until
                // it reaches white.
                hlsColor.L = Math.Min(hlsColor.L * factor, 1.0);

                return HlsToRgb(hlsColor);
            }
            else
                return (value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        private static HlsColor RgbToHls(Color rgbColor) {
            var hlsColor = new HlsColor();
            double r = rgbColor.R / 255.0;
            double g = rgbColor.G / 255.0;
            double b = rgbColor.B / 255.0;
            double a = rgbColor.A / 255.0;

            double v_min = Math.Min(r, Math.Min(g, b));
            double v_max = Math.Max(r, Math.Max(g, b));
            double v_delta = v_max - v_min;

            // A grey has no hue or saturation, so L is set to v_max and the saturation formulas
            // below, whose denominators could be zero, are skipped.
            if (v_max == v_min) {
                hlsColor.H = 0.0;
                hlsColor.S = 0.0;
                hlsColor.L = v_max;
                hlsColor.A = a;

                return (hlsColor);
            }

            hlsColor.L = (v_min + v_max) / 2;

            if (hlsColor.L < .5) {
                hlsColor.S = v_delta / (v_max + v_min);
            }
            else {
                hlsColor.S = v_delta / (2 - v_max - v_min);
            }

            // These tests are not else-if, so when two channels tie for the maximum, the later
            // test wins.
            if (r == v_max)
                hlsColor.H = (g - b) / v_delta;
            if (g == v_max)
                hlsColor.H = 2.0 + (b - r) / v_delta;
            if (b == v_max)
                hlsColor.H = 4.0 + (r - g) / v_delta;

            // Scales the hue sector from 0–6 to degrees. A negative result, from red with b
            // greater than g, wraps into 0–360.
            hlsColor.H *= 60.0;

            if (hlsColor.H < 0.0)
                hlsColor.H += 360;

            hlsColor.A = a;

            return (hlsColor);
        }

        private static Color HlsToRgb(HlsColor hlsColor) {
            var rgb = new Color();

            // Zero saturation means grey: every channel is L scaled to 0–255 and truncated by the
            // byte cast.
            if (hlsColor.S == 0.0) {
                rgb.R = (byte)(hlsColor.L * 255.0);
                rgb.G = (byte)(hlsColor.L * 255.0);
                rgb.B = (byte)(hlsColor.L * 255.0);
                rgb.A = (byte)(hlsColor.A * 255.0);

                return (rgb);
            }

            double v_2;

            if (hlsColor.L < .5) {
                v_2 = hlsColor.L * (1 + hlsColor.S);
            }
            else {
                v_2 = hlsColor.L + hlsColor.S - hlsColor.L * hlsColor.S;
            }

            double v_1 = 2.0 * hlsColor.L - v_2;
            double h = hlsColor.H / 360.0;

            double temp = h + (1 / 3.0);
            double r = SetColor(v_2, v_1, temp);

            temp = h;
            double g = SetColor(v_2, v_1, temp);

            temp = h - (1 / 3.0);
            double b = SetColor(v_2, v_1, temp);

            // The byte casts truncate, so 0.5 becomes 127, not 128.
            rgb.R = (byte)(r * 255.0);
            rgb.G = (byte)(g * 255.0);
            rgb.B = (byte)(b * 255.0);
            rgb.A = (byte)(hlsColor.A * 255.0);

            return (rgb);
        }

        /// <summary>
        /// t1 is the upper level v_2 and t2 the lower level v_1. t3 is wrapped into 0–1 once, which
        /// is enough for the offsets of ±1/3 used above.
        /// </summary>
        private static double SetColor(double t1, double t2, double t3) {
            if (t3 < 0.0)
                t3++;

            if (t3 > 1.0)
                t3--;

            double temp;

            // The level rises over the first sixth of the hue circle, stays at t1 up to half,
            // falls until two thirds, and is t2 after that.
            if (6.0 * t3 < 1.0) {
                temp = t2 + (t1 - t2) * 6.0 * t3;
            }
            else if (2.0 * t3 < 1.0) {
                temp = t1;
            }
            else if (3.0 * t3 < 2.0) {
                temp = t2 + (t1 - t2) * ((2.0 / 3.0) - t3) * 6.0;
            }
            else {
                temp = t2;
            }

            return (temp);
        }
    }
}
