/*
 * Answers whether a ListBoxItem is the final container of the nearest ItemsControl above it in the
 * visual tree, and returns false for any other input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace fennevia.AFM.Client.Charting
{
    public class IsLastItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ListBoxItem)
            {
                ListBoxItem item = (ListBoxItem)value;
                DependencyObject parent = item;
                do
                {
                    // Walks up one visual parent at a time; an item not yet in a visual tree ends
                    // the loop with null, which yields false.
                    parent = VisualTreeHelper.GetParent(parent);
                }
                while (parent != null && !(parent is ItemsControl));

                if (parent is ItemsControl)
                {
                    var ic = (parent as ItemsControl);
                    // IndexFromContainer gives -1 for a container the generator does not own.
                    int index = ic.ItemContainerGenerator.IndexFromContainer(item);
                    if (index == ic.Items.Count - 1)
                        return true;
                }
            }
            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
