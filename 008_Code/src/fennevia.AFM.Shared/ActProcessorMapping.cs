/*
 * Pairs a MYOB source table and field with an ACT destination field, and adds an aggregate type, a
 * date window and a minimum-value option. Every property setter stores its field and raises
 * PropertyChanged only when the value actually changes, so a bound view gets one event per real
 * edit. IsValid checks the names and, for a financial-year window, the start date. GetDateRange
 * turns the window type and offset into concrete dates counted from DateTime.Today. Clone copies
 * every setting into a new object that has no event subscribers.
 */
using System;
using System.Linq;

using System.ComponentModel;

namespace fennevia.AFM.Shared
{
    public class ActProcessorMapping : INotifyPropertyChanged
    {
        #region Private members

        private String _DisplayName;
        private Boolean _IsEnabled;
        /// <summary>
        /// Clone copies this flag, but ActProcessorConfig's XML does not, so after a load it is the
        /// constructor's true.
        /// </summary>
        private Boolean _IsUsingCache;

        private String _MyobSourceTableName;
        private String _MyobSourceFieldName;

        private AggregateType _AggregateType;
        private AggregateDateRangeType _AggregateDateRangeType;
        private Int32 _FinancialYearStartDay;
        private Int32 _FinancialYearStartMonth;
        private AggregateDateRangeOffset _AggregateDateRangeOffset;

        private String _ActDestFieldName;
        private ActFieldDataType _ActDestFieldDataType;

        private Boolean _OnlyUpdateIfDestinationBlank;

        private Boolean _UsesMinValue;
        private Double _MinValue;

        #endregion

        #region Public members

        /// <summary>
        /// The defaults are: disabled, Character destination type, no aggregation, the All date
        /// range with no offset, cache on, no minimum, and a financial year starting on day 1 of
        /// month 7.
        /// </summary>
        public ActProcessorMapping()
        {
            this.IsEnabled = false;
            this.ActDestFieldDataType = ActFieldDataType.Character;
            this.AggregateType = AggregateType.None;
            this.AggregateDateRangeType = AggregateDateRangeType.All;
            this.AggregateDateRangeOffset = AggregateDateRangeOffset.None;
            this.IsUsingCache = true;
            this.OnlyUpdateIfDestinationBlank = false;
            this.UsesMinValue = false;
            this.MinValue = 0;
            this.FinancialYearStartDay = 1;
            this.FinancialYearStartMonth = 7;
        }

        /// <summary>
        /// Copies every setting, IsUsingCache included. The setters fire during the initializer,
        /// but the new object has no PropertyChanged subscribers yet, so nothing is notified.
        /// </summary>
        public ActProcessorMapping Clone()
        {
            return new ActProcessorMapping
            {
                DisplayName = this.DisplayName,
                IsEnabled = this.IsEnabled,
                IsUsingCache = this.IsUsingCache,
                OnlyUpdateIfDestinationBlank = this.OnlyUpdateIfDestinationBlank,
                MyobSourceTableName = this.MyobSourceTableName,
                MyobSourceFieldName = this.MyobSourceFieldName,
                ActDestFieldName = this.ActDestFieldName,
                ActDestFieldDataType = this.ActDestFieldDataType,
                AggregateType = this.AggregateType,
                AggregateDateRangeType = this.AggregateDateRangeType,
                AggregateDateRangeOffset = this.AggregateDateRangeOffset,
                UsesMinValue = this.UsesMinValue,
                MinValue = this.MinValue,
                FinancialYearStartDay = this.FinancialYearStartDay,
                FinancialYearStartMonth = this.FinancialYearStartMonth
            };
        }

        public String DisplayName
        {
            get { return _DisplayName; }
            set
            {
                // Returning on equal values stops PropertyChanged firing for no-op assignments.
                // String == compares by content, so assigning an equal string is also a no-op.
                if (_DisplayName == value)
                    return;

                _DisplayName = value;
                RaisePropertyChanged("DisplayName");
            }

        }

        public Boolean IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value)
                    return;

                _IsEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }

        }

        public Boolean IsUsingCache
        {
            get { return _IsUsingCache; }
            set
            {
                if (_IsUsingCache == value)
                    return;

                _IsUsingCache = value;
                RaisePropertyChanged("IsUsingCache");
            }

        }

        public String MyobSourceTableName
        {
            get { return _MyobSourceTableName; }
            set
            {
                if (_MyobSourceTableName == value)
                    return;

                _MyobSourceTableName = value;
                RaisePropertyChanged("MyobSourceTableName");
            }

        }

        public String MyobSourceFieldName
        {
            get { return _MyobSourceFieldName; }
            set
            {
                if (_MyobSourceFieldName == value)
                    return;

                _MyobSourceFieldName = value;
                RaisePropertyChanged("MyobSourceFieldName");
            }
        }

        public AggregateType AggregateType
        {
            get { return _AggregateType; }
            set
            {
                if (_AggregateType == value)
                    return;

                _AggregateType = value;
                RaisePropertyChanged("AggregateType");
            }
        }

        public AggregateDateRangeType AggregateDateRangeType
        {
            get { return _AggregateDateRangeType; }
            set
            {
                if (_AggregateDateRangeType == value)
                    return;

                _AggregateDateRangeType = value;
                RaisePropertyChanged("AggregateDateRangeType");
            }
        }

        /// <summary>
        /// The value is not range-checked here; IsValid is what rejects a day and month that form
        /// no date in the current year.
        /// </summary>
        public Int32 FinancialYearStartDay
        {
            get { return _FinancialYearStartDay; }
            set
            {
                if (_FinancialYearStartDay == value)
                    return;

                _FinancialYearStartDay = value;
                RaisePropertyChanged("FinancialYearStartDay");
            }
        }

        public Int32 FinancialYearStartMonth
        {
            get { return _FinancialYearStartMonth; }
            set
            {
                if (_FinancialYearStartMonth == value)
                    return;

                _FinancialYearStartMonth = value;
                RaisePropertyChanged("FinancialYearStartMonth");
            }
        }

        public AggregateDateRangeOffset AggregateDateRangeOffset
        {
            get { return _AggregateDateRangeOffset; }
            set
            {
                if (_AggregateDateRangeOffset == value)
                    return;

                _AggregateDateRangeOffset = value;
                RaisePropertyChanged("AggregateDateRangeOffset");
            }
        }

        public String ActDestFieldName
        {
            get { return _ActDestFieldName; }
            set
            {
                if (_ActDestFieldName == value)
                    return;

                _ActDestFieldName = value;
                RaisePropertyChanged("ActDestFieldName");
            }
        }

        public ActFieldDataType ActDestFieldDataType
        {
            get { return _ActDestFieldDataType; }
            set
            {
                if (_ActDestFieldDataType == value)
                    return;

                _ActDestFieldDataType = value;
                RaisePropertyChanged("ActDestFieldDataType");
            }
        }

        public Boolean OnlyUpdateIfDestinationBlank
        {
            get { return _OnlyUpdateIfDestinationBlank; }
            set
            {
                if (_OnlyUpdateIfDestinationBlank == value)
                    return;

                _OnlyUpdateIfDestinationBlank = value;
                RaisePropertyChanged("OnlyUpdateIfDestinationBlank");
            }
        }

        public Boolean UsesMinValue
        {
            get { return _UsesMinValue; }
            set
            {
                if (_UsesMinValue == value)
                    return;

                _UsesMinValue = value;
                RaisePropertyChanged("UsesMinValue");
            }
        }

        /// <summary>
        /// MinValue is stored whatever UsesMinValue says, and ToString prints it only when
        /// UsesMinValue is true. As a double it is compared exactly in the equality check.
        /// </summary>
        public Double MinValue
        {
            get { return _MinValue; }
            set
            {
                if (_MinValue == value)
                    return;

                _MinValue = value;
                RaisePropertyChanged("MinValue");
            }
        }

        /// <summary>
        /// A mapping is valid only when the source table, source field and destination field names
        /// are all non-empty. For a FinancialYear range, the start day and month must form a real
        /// date in the current year. For example, month 2 with day 30 builds "&lt;year&gt;-2-30",
        /// which TryParse rejects, and day 29 of month 2 passes only in a leap year. GetDateRange
        /// builds the same date with the DateTime constructor, which throws instead of returning
        /// false.
        /// </summary>
        public Boolean IsValid()
        {
            if (String.IsNullOrEmpty(this.MyobSourceTableName)) return false;
            if (String.IsNullOrEmpty(this.MyobSourceFieldName)) return false;
            if (String.IsNullOrEmpty(this.ActDestFieldName)) return false;

            if(this.AggregateDateRangeType == AggregateDateRangeType.FinancialYear)
            {
                DateTime fyDate;
                if (!DateTime.TryParse(String.Format("{0}-{1}-{2}", DateTime.Today.Year, this.FinancialYearStartMonth, this.FinancialYearStartDay), out fyDate)) return false;
            }
            return true;
        }

        /// <summary>
        /// Both formats list the same fields. The first, used when UsesMinValue is true, adds
        /// MinValue under the "Uses Min Value" label, which shifts the FY placeholders to {7} and
        /// {8}.
        /// </summary>
        public override String ToString()
        {
            if (this.UsesMinValue)
            {
                return String.Format("MYOB Field: [{0}].[{1}], ACT Field: {2}, Agg Type: {3}, Agg Date Range: {4}, Agg Date Offset: {5}, Uses Min Value: {6}, FY Start Day: {7}, FY Start Month: {8}",
                    this.MyobSourceTableName,
                    this.MyobSourceFieldName,
                    this.ActDestFieldName,
                    this.AggregateType,
                    this.AggregateDateRangeType,
                    this.AggregateDateRangeOffset,
                    this.MinValue,
                    this.FinancialYearStartDay,
                    this.FinancialYearStartMonth
                    );
            }

            return String.Format("MYOB Field: [{0}].[{1}], ACT Field: {2}, Agg Type: {3}, Agg Date Range: {4}, Agg Date Offset: {5}, FY Start Day: {6}, FY Start Month: {7}",
                    this.MyobSourceTableName,
                    this.MyobSourceFieldName,
                    this.ActDestFieldName,
                    this.AggregateType,
                    this.AggregateDateRangeType,
                    this.AggregateDateRangeOffset,
                    this.FinancialYearStartDay,
                    this.FinancialYearStartMonth
                    );
        }

        /// <summary>
        /// Both out values start null. The All type and any unlisted range type leave both null,
        /// and DaysOver90 leaves startDate null. Only the Last and Previous offsets move the window
        /// back one or two periods; any other offset keeps the current period. Month, quarter, year
        /// and financial-year ends fall at midnight on the last day, while the day-bucket ends fall
        /// at 23:59:59.
        /// </summary>
        public void GetDateRange(out DateTime? startDate, out DateTime? endDate)
        {
            DateTime today = DateTime.Today;
            startDate = null;
            endDate = null;

            switch (this.AggregateDateRangeType)
            {
                case AggregateDateRangeType.All:
                default:
                    //Do nothing, out params are null...
                    break;

                case AggregateDateRangeType.Month:
                    // For example, today 15 May with Last gives a start of 1 April, and the end
                    // line below then gives 30 April.
                    startDate = new DateTime(today.Year, today.Month, 1); //First day of this month
                    if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Last)
                        startDate = startDate.Value.AddMonths(-1); //First day of last month
                    else if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Previous)
                        startDate = startDate.Value.AddMonths(-2); //First day of month before last month
                    endDate = startDate.Value.AddMonths(1).AddDays(-1); //First day of next month - a day
                    break;

                case AggregateDateRangeType.Quarter:
                    // Quarters are calendar quarters chosen from the month. August is above 6 but
                    // not above 9, so Q3 starts on 1 July. With Previous the start moves back six
                    // months to 1 January, and the end becomes 31 March.
                    if (today.Month > 9)
                        startDate = new DateTime(today.Year, 10, 1); //First day of Q4
                    else if (today.Month > 6)
                        startDate = new DateTime(today.Year, 7, 1); //First day of Q3
                    else if (today.Month > 3)
                        startDate = new DateTime(today.Year, 4, 1); //First day of Q2
                    else
                        startDate = new DateTime(today.Year, 1, 1); //First day of Q1
                    if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Last)
                        startDate = startDate.Value.AddMonths(-3); //First day of previous quarter
                    else if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Previous)
                        startDate = startDate.Value.AddMonths(-6); //First day of quarter before previous quarter
                    endDate = startDate.Value.AddMonths(3).AddDays(-1); //Last day of specified quarter
                    break;

                case AggregateDateRangeType.Year:
                    // AddYears on 1 January keeps the range a full calendar year, so Last gives 1
                    // January to 31 December of the year before.
                    startDate = new DateTime(today.Year, 1, 1); //First day of this year
                    if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Last)
                        startDate = startDate.Value.AddYears(-1); //First day of last year
                    else if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Previous)
                        startDate = startDate.Value.AddYears(-2); //First day of the year before last year
                    endDate = startDate.Value.AddYears(1).AddDays(-1); //January 1st of next year minus a day
                    break;

                case AggregateDateRangeType.FinancialYear:
                    // Example with start day 1 and month 7: today 10 March is before this year's 1
                    // July, so the range runs from 1 July last year to 30 June this year. On 1
                    // July itself, today equals fyDate, so the new financial year has started.
                    DateTime fyDate = new DateTime(today.Year, this.FinancialYearStartMonth, this.FinancialYearStartDay);
                    if (today < fyDate) //E.g.: if today is 2016-07-06 but my FY starts in September, then this FY started in 2015-09-01 (devoid of FY start)
                        startDate = fyDate.AddYears(-1);
                    else //Today is after the FY has started, so our FY is the year starting 
                        startDate = fyDate;
                    if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Last)
                        startDate = startDate.Value.AddYears(-1); //First day of last financial year
                    else if (this.AggregateDateRangeOffset == AggregateDateRangeOffset.Previous)
                        startDate = startDate.Value.AddYears(-2); //First day of the financial year before last
                    endDate = startDate.Value.AddYears(1).AddDays(-1); //The day before the next financial year starts
                    break;

                case AggregateDateRangeType.Days0To30:
                    // Rebuilding the date drops any time part. If today is 31 May, startDate is 1
                    // May at midnight and endDate is 31 May at 23:59:59, so this bucket spans 31
                    // calendar days including today.
                    endDate = new DateTime(today.Year, today.Month, today.Day);
                    startDate = endDate.Value.AddDays(-30);
                    endDate = endDate.Value.AddDays(1).AddSeconds(-1);
                    break;

                case AggregateDateRangeType.Days31To60:
                    // Ends at today minus 31 days and spans 30 days. If today is 31 May, the range
                    // is 1 April 00:00 to 30 April 23:59:59, ending the day before the 0-30
                    // bucket's startDate.
                    endDate = new DateTime(today.Year, today.Month, today.Day).AddDays(-31);
                    startDate = endDate.Value.AddDays(-29);
                    endDate = endDate.Value.AddDays(1).AddSeconds(-1);
                    break;

                case AggregateDateRangeType.Days61To90:
                    // The same 30-day shape, ending at today minus 61 days. If today is 31 May,
                    // the range is 2 March to 31 March 23:59:59, ending the day before the 31-60
                    // bucket starts.
                    endDate = new DateTime(today.Year, today.Month, today.Day).AddDays(-61);
                    startDate = endDate.Value.AddDays(-29);
                    endDate = endDate.Value.AddDays(1).AddSeconds(-1);
                    break;

                case AggregateDateRangeType.DaysOver90:
                    // There is no startDate, only an end at today minus 91 days. If today is 31
                    // May, that end is 1 March 23:59:59, the day before the 61-90 bucket starts.
                    endDate = new DateTime(today.Year, today.Month, today.Day).AddDays(-91);
                    endDate = endDate.Value.AddDays(1).AddSeconds(-1);
                    break;
            }
        }

        #endregion

        #region RaisePropertyChanged

        /// <summary>
        /// Raised by every property setter with the property's name after the field has changed, so
        /// handlers read the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
