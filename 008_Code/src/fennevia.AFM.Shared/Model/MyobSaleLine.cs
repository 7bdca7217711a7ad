/*
 * Carries one line of a sale, from item number, date and quantity through prices, discount,
 * totals, job, tax code and tax amounts, as a data contract that reports changes through
 * INotifyPropertyChanged. Each property has a private backing field and a setter that returns
 * early on an equal value and otherwise calls RaisePropertyChanged with its own name. Every figure
 * is stored as given: nothing here derives totals from quantity, price or discount, or tax amounts
 * from the tax code. IsLocked is the one property without DataMember, so it is not serialized.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContract]
	public class MyobSaleLine : INotifyPropertyChanged
	{
		#region Order
		/// <summary>
		/// A plain stored number; nothing here keeps SaleLines sorted by it or checks that values
		/// are unique.
		/// </summary>
		private int _Order;
		[DataMember]
		public int Order
		{
			get { return _Order; }
			set
			{
				if (_Order == value) return;
				_Order = value;
				RaisePropertyChanged("Order");
			}
		}
		#endregion

        #region ItemNumber
        private string _ItemNumber;
		[DataMember]
		public string ItemNumber
		{
			get { return _ItemNumber; }
			set
			{
				if (_ItemNumber == value) return;
				_ItemNumber = value;
				RaisePropertyChanged("ItemNumber");
			}
		}
		#endregion
			
		#region DetailDate
		/// <summary>
		/// DateTime is a value type, so an unset line date is DateTime.MinValue, not null.
		/// </summary>
		private DateTime _DetailDate;
		[DataMember]
		public DateTime DetailDate
		{
			get { return _DetailDate; }
			set
			{
				if (_DetailDate == value) return;
				_DetailDate = value;
				RaisePropertyChanged("DetailDate");
			}
		}
		#endregion
			
        #region Quantity
        /// <summary>
        /// A double, so fractional quantities are accepted, and the equality guard compares them
        /// exactly.
        /// </summary>
        private double _Quantity;
		[DataMember]
		public double Quantity
		{
			get { return _Quantity; }
			set
			{
				if (_Quantity == value) return;
				_Quantity = value;
				RaisePropertyChanged("Quantity");
			}
		}
		#endregion
			
		#region Description
		private string _Description;
		[DataMember]
		public string Description
		{
			get { return _Description; }
			set
			{
				if (_Description == value) return;
				_Description = value;
				RaisePropertyChanged("Description");
			}
		}
		#endregion

			
		#region AccountNumber
		/// <summary>
		/// An int, unlike the string identifiers around it, so an account must be a whole number in
		/// Int32 range.
		/// </summary>
		private int _AccountNumber;
		[DataMember]
		public int AccountNumber
		{
			get { return _AccountNumber; }
			set
			{
				if (_AccountNumber == value) return;
				_AccountNumber = value;
				RaisePropertyChanged("AccountNumber");
			}
		}
		#endregion

		#region ActivityID
		private string _ActivityID;
		[DataMember]
		public string ActivityID
		{
			get { return _ActivityID; }
			set
			{
				if (_ActivityID == value) return;
				_ActivityID = value;
				RaisePropertyChanged("ActivityID");
			}
		}
		#endregion

		#region LocationIdentification
		private string _LocationIdentification;
		[DataMember]
		public string LocationIdentification
		{
			get { return _LocationIdentification; }
			set
			{
				if (_LocationIdentification == value) return;
				_LocationIdentification = value;
				RaisePropertyChanged("LocationIdentification");
			}
		}
		#endregion
			
			
        #region ExTaxPrice
        /// <summary>
        /// ExTaxPrice, IncTaxPrice, ExTaxTotal and IncTaxTotal are independent fields, so changing
        /// a price or Discount leaves the totals as they were and raises only its own notification.
        /// </summary>
        private double _ExTaxPrice;
		[DataMember]
		public double ExTaxPrice
		{
			get { return _ExTaxPrice; }
			set
			{
				if (_ExTaxPrice == value) return;
				_ExTaxPrice = value;
				RaisePropertyChanged("ExTaxPrice");
			}
		}
		#endregion
			
        #region IncTaxPrice
        private double _IncTaxPrice;
		[DataMember]
		public double IncTaxPrice
		{
			get { return _IncTaxPrice; }
			set
			{				
				if (_IncTaxPrice == value) return;
				_IncTaxPrice = value;
				RaisePropertyChanged("IncTaxPrice");
			}
		}
		#endregion
			
        #region Discount
        private double _Discount;
		[DataMember]
		public double Discount
		{
			get { return _Discount; }
			set
			{
				if (_Discount == value) return;
				_Discount = value;
				RaisePropertyChanged("Discount");
			}
		}
		#endregion
			
        #region ExTaxTotal
        private double _ExTaxTotal;
		[DataMember]
		public double ExTaxTotal
		{
			get { return _ExTaxTotal; }
			set
			{
				if (_ExTaxTotal == value) return;
				_ExTaxTotal = value;
				RaisePropertyChanged("ExTaxTotal");
			}
		}
		#endregion
			
        #region IncTaxTotal
        private double _IncTaxTotal;
		[DataMember]
		public double IncTaxTotal
		{
			get { return _IncTaxTotal; }
			set
			{
				if (_IncTaxTotal == value) return;
				_IncTaxTotal = value;
				RaisePropertyChanged("IncTaxTotal");
			}
		}
		#endregion
			
		#region Job
		private string _Job;
		[DataMember]
		public string Job
		{
			get { return _Job; }
			set
			{
				if (_Job == value) return;
				_Job = value;
				RaisePropertyChanged("Job");
			}
		}
		#endregion
			
		#region TaxCode
		private string _TaxCode;
		[DataMember]
		public string TaxCode
		{
			get { return _TaxCode; }
			set
			{
				if (_TaxCode == value) return;
				_TaxCode = value;
				RaisePropertyChanged("TaxCode");
			}
		}
		#endregion
			
        #region NonGSTLCTAmount
        private double _NonGSTLCTAmount;
		[DataMember]
		public double NonGSTLCTAmount
		{
			get { return _NonGSTLCTAmount; }
			set
			{
				if (_NonGSTLCTAmount == value) return;
				_NonGSTLCTAmount = value;
				RaisePropertyChanged("NonGSTLCTAmount");
			}
		}
		#endregion
			
        #region GSTAmount
        private double _GSTAmount;
		[DataMember]
		public double GSTAmount
		{
			get { return _GSTAmount; }
			set
			{
				if (_GSTAmount == value) return;
				_GSTAmount = value;
				RaisePropertyChanged("GSTAmount");
			}
		}
		#endregion
			
        #region LCTAmount
        private double _LCTAmount;
		[DataMember]
		public double LCTAmount
		{
			get { return _LCTAmount; }
			set
			{
				if (_LCTAmount == value) return;
				_LCTAmount = value;
				RaisePropertyChanged("LCTAmount");
			}
		}
		#endregion

        #region IsLocked
        /// <summary>
        /// Not a DataMember, so it is dropped when the line is serialized and comes back false on
        /// the receiving side.
        /// </summary>
        private bool _IsLocked;
		public bool IsLocked
		{
			get { return _IsLocked; }
			set
			{
				if (_IsLocked == value) return;
				_IsLocked = value;
				RaisePropertyChanged("IsLocked");
			}
		}
		#endregion

		#region Property Changed
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Does nothing when no handler is attached, and the name string must match the property
		/// for listeners to see the right change.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
