/*
 * Gives the start angle, in degrees, of a point's pie wedge: the sum of values before the point,
 * divided by the sum of all values, times 360. The inputs must be the hosting ItemsControl, the
 * point collection and the point, in that order; any other inputs yield 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace fennevia.AFM.Client.Charting
{
    public class RotationAngleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is ItemsControl && values[1] is ICollection<ChartPoint> && values[2] is ChartPoint)
            {
                var itemsControl = values[0] as ItemsControl;
                var points = values[1] as ICollection<ChartPoint>;
                var point = (ChartPoint)values[2];

                DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromItem(point);
                int pointIndex = 0;

                // Until a container is generated for the point, its index stays 0 and the wedge
                // starts at 0 degrees.
                if (container != null)
                    pointIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);

                double total = points.Select(p => p.Value).Sum();
                double precedingTotal = 0;

                // Assumes the collection's order matches container order. Example: for values 10,
                // 30 and 60, the third point gives 40 / 100 * 360 = 144.
                if (pointIndex > 0)
                    precedingTotal = points.Select(p => p.Value).Take(pointIndex).Sum();

                return (precedingTotal / total) * 360;

            }
            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
