/*
 * Wraps an opportunity in a bindable object for display, turning its status, stage and dates into
 * values ready to show. The two-argument constructor reads everything from the opportunity except
 * the total, which the caller supplies. The parameterless constructor leaves every field at its
 * default for later assignment. Each setter raises PropertyChanged only when the value changes.
 * ProductCount is the exception: it is set once in the constructor and never notifies. The
 * constructor does not fill MYOBInvoiceNumber, so it stays null until set.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace fennevia.AFM.Client.ViewModels
{
    using Act.Framework.Opportunities;
    using Shared;

    /// <summary>
    /// Provides a partial view of opportunity details.
    /// </summary>
    public class OpportunityViewModel : INotifyPropertyChanged
    {
        public OpportunityViewModel()
        {
        }

        /// <summary>
        /// The caller supplies total, and nothing here derives it from the products.
        /// </summary>
        public OpportunityViewModel(Opportunity opportunity, decimal total)
        {
            OpportunityID = opportunity.ID;
            Name = opportunity.Name;
            EstimatedCloseDate = opportunity.EstimatedCloseDate;
            // Won opportunities sort by their actual close date and also expose it. All others
            // sort by the estimated date and leave ActualCloseDate null. For example, a lost
            // opportunity sorts by its estimate even though it is closed.
            if (opportunity.Status == OpportunityStatus.Won)
            {
                ActualCloseDate = opportunity.ActualCloseDate;
                SortDate = opportunity.ActualCloseDate;
            }
            else
            {
                SortDate = opportunity.EstimatedCloseDate;
            }            

            // Lost and Won both read as closed with the outcome appended. Any status not listed
            // falls back to the enum member's own name.
            switch (opportunity.Status)
            {
                case OpportunityStatus.Inactive:
                    {
                        StatusText = "Inactive";
                        break;
                    }
                case OpportunityStatus.Lost:
                    {
                        StatusText = "Closed - Lost";
                        break;
                    }
                case OpportunityStatus.Open:
                    {
                        StatusText ="Open";
                        break;
                    }
                case OpportunityStatus.Won:
                    {
                        StatusText ="Closed - Won";
                        break;
                    }
                default:
                    {
                        StatusText = opportunity.Status.ToString();
                        break;
                    }
            } //end switch

            // A missing stage shows as a dash rather than an empty cell.
            if (opportunity.Stage != null)
                StageText = opportunity.Stage.Name;
            else
                StageText = "-";


            // RecordOwner is filled from the record's creator.
            RecordOwner = opportunity.RecordCreator;
            // Enumerates the products once to count them. The count is fixed here and is not
            // refreshed if products change later.
            ProductCount = opportunity.GetProducts(null).Count();
            Total = total;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Guid _OpportunityID;
        public Guid OpportunityID
        {
            get { return _OpportunityID; }
            set
            {
                if (_OpportunityID != value)
                {
                    _OpportunityID = value;
                    RaisePropertyChanged("OpportunityID");
                }

            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }

            }

        }

        /// <summary>
        /// Holds whichever date the constructor picked for ordering, so one column can sort won and
        /// unwon opportunities together.
        /// </summary>
        private DateTime _SortDate;
        public DateTime SortDate
        {
            get { return _SortDate; }
            set
            {
                if (_SortDate != value)
                {
                    _SortDate = value;
                    RaisePropertyChanged("SortDate");
                }

            }
        }

        private DateTime _EstimatedCloseDate;
        public DateTime EstimatedCloseDate
        {
            get { return _EstimatedCloseDate; }
            set
            {
                if (_EstimatedCloseDate != value)
                {
                    _EstimatedCloseDate = value;
                    RaisePropertyChanged("EstimatedCloseDate");
                }

            }

        }

        /// <summary>
        /// Nullable because only won opportunities get an actual close date here.
        /// </summary>
        private DateTime? _ActualCloseDate;
        public DateTime? ActualCloseDate
        {
            get { return _ActualCloseDate; }
            set
            {
                if (_ActualCloseDate != value)
                {
                    _ActualCloseDate = value;
                    RaisePropertyChanged("ActualCloseDate");
                }

            }

        }

        private string _StatusText;
        public string StatusText
        {
            get { return _StatusText; }
            set
            {
                if (_StatusText != value)
                {
                    _StatusText = value;
                    RaisePropertyChanged("StatusText");
                }

            }

        }

        private string _StageText;
        public string StageText
        {
            get { return _StageText; }
            set
            {
                if (_StageText != value)
                {
                    _StageText = value;
                    RaisePropertyChanged("StageText");
                }

            }

        }

        private string _RecordOwner;
        public string RecordOwner
        {
            get { return _RecordOwner; }
            set
            {
                if (_RecordOwner != value)
                {
                    _RecordOwner = value;
                    RaisePropertyChanged("RecordOwner");
                }

            }

        }

        /// <summary>
        /// Only the constructor assigns this, and it raises no change notification.
        /// </summary>
        public int ProductCount { get; private set; }

        private decimal _Total;
        public decimal Total
        {
            get { return _Total; }
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    RaisePropertyChanged("Total");
                }

            }

        }

        private string _MYOBInvoiceNumber;
        public string MYOBInvoiceNumber
        {
            get { return _MYOBInvoiceNumber; }
            set
            {
                if (_MYOBInvoiceNumber != value)
                {
                    _MYOBInvoiceNumber = value;
                    RaisePropertyChanged("MYOBInvoiceNumber");
                }

            }

        }

        /// <summary>
        /// Protected so derived view models can raise notifications for their own properties. It
        /// does nothing when no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
    }
}
