/*
 * A serializable chart made of a title and a list of key/value points, each value a double. The
 * constructor starts ChartItems as an empty list, so callers can add to it without checking for
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class AFMChart
    {
        public AFMChart()
        {
            this.ChartItems = new List<AFMChartItem>();
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public List<AFMChartItem> ChartItems { get; set; }
    }

    [DataContract]
    public class AFMChartItem
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public double Value { get; set; }
    }
}
