namespace fennevia.AFM.Client.Converters {
    using fennevia.AFM.Shared;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Data;


    /// <summary>
    /// Takes in a list of MyobCacheJob objects and outputs a string containing the concatenated job numbers, 
    /// e.g. "J00001, J00010.2, J00500.3". If the optional parameter given is "detailedList",
    /// the job names are included in the output string as well.
    /// </summary>
    [ValueConversion(typeof(List<MyobCacheJob>), typeof(string))]
    public class JobsToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The value must be a List<MyobCacheJob> or a subclass of it. Other job collections
            // and empty lists return null, not an empty string.
            if (value is List<MyobCacheJob> && (value as List<MyobCacheJob>).Count > 0) {
                StringBuilder sb = new StringBuilder();
                List<MyobCacheJob> jobs = (List<MyobCacheJob>)value;

                // Sorting uses the default comparer for the JobNumber type. OrderBy is stable, so
                // equal job numbers keep their list order.
                IOrderedEnumerable<MyobCacheJob> sortedJobs = jobs.OrderBy(job => job.JobNumber);

                // Output a detailed list of jobs (one line per job) if the optional parameter given is equal to "detailedList"
                if (parameter is string && (string)parameter == "detailedList") {
                    foreach (MyobCacheJob job in sortedJobs) {
                        // The separator depends on the builder's length, not the position in the
                        // list. A null or empty first entry leaves the builder empty, so the next
                        // entry gets no leading break.
                        if (sb.Length > 0)
                            sb.AppendLine();

                        sb.Append(job.JobNumberName);
                    }
                }
                else {
                    foreach (MyobCacheJob job in sortedJobs) {
                        if (sb.Length > 0)
                            sb.Append(", ");

                        sb.Append(job.JobNumber);
                    }
                }

                return sb.ToString();
            }
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
