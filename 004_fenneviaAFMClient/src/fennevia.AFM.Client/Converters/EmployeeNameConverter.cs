/*
 * Shows an employee's name for a CardRecordID by searching the Employees collection on each
 * conversion. Any value that is not an int, or a null Employees collection, gives null.
 */
namespace fennevia.AFM.Client.Converters {
    using fennevia.AFM.Shared;
    using System;

    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Windows.Data;


    // Map employee CardRecordID Values to employee names
    [ValueConversion(typeof(int), typeof(string))]
    public class EmployeeNameConverter : IValueConverter {
        /// <summary>Collection of employees that map CardRecordID values to names</summary>
        public ObservableCollection<MyobCacheEmployee> Employees { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                string name = null;

                // FirstOrDefault picks the first match when IDs repeat and gives null when none
                // match.
                if (value is int && Employees != null)
                    name = Employees.Where(employee => employee.CardRecordID == (int)value).Select(employee => employee.Name).FirstOrDefault();

                return name;
            }
            catch {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
