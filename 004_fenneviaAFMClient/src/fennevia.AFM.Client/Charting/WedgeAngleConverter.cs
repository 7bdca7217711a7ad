/*
 * Gives the sweep angle of a point's pie wedge as its value's share of the total times 360. The
 * second input must be an ObservableCollection of ChartPoint; any other set of inputs yields 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace fennevia.AFM.Client.Charting
{
    public class WedgeAngleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is ItemsControl && values[1] is ObservableCollection<ChartPoint> && values[2] is ChartPoint)
            {
                var itemsControl = values[0] as ItemsControl;
                var points = values[1] as ObservableCollection<ChartPoint>;
                var point = (ChartPoint)values[2];

                var total = points.Select(p => p.Value).Sum();
                // Example: a value of 25 out of a total of 100 gives 90 degrees.
                var angle = point.Value / total * 360;

                // A single point holding the whole total would give exactly 360, where start and
                // end coincide; capping just below that keeps them apart.
                if (angle >= 360)
                    angle = 359.99999;

                return angle;
            }
            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
