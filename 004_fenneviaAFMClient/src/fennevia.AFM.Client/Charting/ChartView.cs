/*
 * Holds the points of one chart for binding. Each item of an AFMChart becomes a ChartPoint that is
 * added to both ChartPoints and ChartItems and keeps a link back to its view. The view works out
 * the largest and total value of the visible points and which point is last. InvalidateAllPoints
 * raises change notices for these and has every point re-raise its IsLastPoint, so it has to be
 * called after points are added, removed or changed for bindings to see new figures.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client.Charting
{
    /// <summary>
    /// The points of one chart (a server AFMChart) as shown by the BarChart and the pie converters.
    /// </summary>
    public class ChartView : IChartView
    {
        public ChartView()
        {
            ChartPoints = new ObservableCollection<ChartPoint>();
            ChartItems = new ObservableCollection<IChartItem>();
        }

        public ChartView(AFMChart chart)
            : this()
        {
            foreach (AFMChartItem item in chart.ChartItems)
            {
                // The same object goes into both collections, so a change to a point shows in
                // either; every point starts visible.
                ChartPoint point = new ChartPoint { ParentChartView = this, Key = item.Key, Value = item.Value, IsVisibleOnChart = true };
                ChartPoints.Add(point);
                ChartItems.Add(point);
            }
            // Called once, after all points are in, so each point's IsLastPoint is judged against
            // the final last point.
            InvalidateAllPoints();
        }

        /// <summary>
        /// The points, typed as the pie converters expect them.
        /// </summary>
        public ObservableCollection<ChartPoint> ChartPoints { get; private set; }

        ObservableCollection<IChartPoint> IChartView.ChartPoints
        {
            // A new collection is built on each read, so adding to or removing from it does not
            // change ChartPoints, though the points inside are the same objects.
            get { return new ObservableCollection<IChartPoint>(ChartPoints); }
        }

        private ObservableCollection<IChartItem> _ChartItems;
        public ObservableCollection<IChartItem> ChartItems
        {
            get { return _ChartItems; }
            set
            {
                // Assigning the same collection raises nothing.
                if (_ChartItems == value) return;
                _ChartItems = value;
                RaisePropertyChanged("ChartItems");
            }
        }

        public double MaxValue
        {
            // Only visible points count. DefaultIfEmpty(0) makes the result 0 when no point is
            // visible, where Max on an empty sequence would throw.
            get { return ChartPoints.Where(p => p.IsVisibleOnChart).Select(p => p.Value).DefaultIfEmpty(0).Max(); }
        }

        public double TotalValue
        {
            // Hidden points are left out; with no visible points the sum is 0.
            get { return ChartPoints.Where(p => p.IsVisibleOnChart).Sum(p => p.Value); }
        }

        public IChartPoint LastChartPoint
        {
            // The last point whether or not it is visible, or null when there are none.
            get { return ChartPoints.LastOrDefault(); }
        }

        public void InvalidateAllPoints()
        {
            foreach (ChartPoint point in ChartPoints)
                point.Invalidate();
            RaisePropertyChanged("MaxValue");
            RaisePropertyChanged("TotalValue");
            RaisePropertyChanged("LastChartPoint");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One bar or wedge of a ChartView.
    /// </summary>
    public class ChartPoint : IChartPoint
    {
        public ChartView ParentChartView { get; set; }

        private object _Key;
        public object Key
        {
            get { return _Key; }
            set { _Key = value; RaisePropertyChanged("Key"); }
        }

        private double _Value;
        public double Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // ValueText follows every Value set, using two decimals and the current culture's
                // group separator; for example, 1234.5 becomes "1,234.50" in an English culture.
                ValueText = value.ToString("N2");
                RaisePropertyChanged("Value");
            }
        }

        private string _ValueText;
        public string ValueText
        {
            get { return _ValueText; }
            set { _ValueText = value; RaisePropertyChanged("ValueText"); }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        private bool _IsVisibleOnChart;
        public bool IsVisibleOnChart
        {
            get { return _IsVisibleOnChart; }
            set { _IsVisibleOnChart = value; RaisePropertyChanged("IsVisibleOnChart"); }
        }

        private bool _IsAggregate;
        public bool IsAggregate
        {
            get { return _IsAggregate; }
            set { _IsAggregate = value; RaisePropertyChanged("IsAggregate"); }
        }

        private string _IconSource;
        public string IconSource
        {
            get { return _IconSource; }
            set { _IconSource = value; RaisePropertyChanged("IconSource"); }
        }

        public bool IsLastPoint
        {
            // Compared by reference with the parent's last point; a point with no parent is never
            // last.
            get { return ParentChartView != null && ParentChartView.LastChartPoint == this; }
        }

        /// <summary>
        /// Re-reads the values that depend on the parent view.
        /// </summary>
        public void Invalidate()
        {
            // IsLastPoint is the only property here that depends on the parent view, so it is the
            // only one raised.
            RaisePropertyChanged("IsLastPoint");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
