/*
 * Holds one sale's header data, from customer name and address through freight, terms, payment
 * details and status, plus its lines in SaleLines, as a serializable data contract. Each stored
 * property has a private backing field and a setter that returns early on an equal value and
 * otherwise calls RaisePropertyChanged with the property's name. The three code properties
 * translate SaleType and SaleStatus to letter codes and throw on values they do not map; they
 * carry no DataMember, so they are not serialized. The constructor starts SaleLines empty and
 * SaleType at Miscellaneous.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	/// <summary>
	/// Only members marked DataMember are serialized, so the computed code properties below are
	/// left out and rebuilt from the enums on each read.
	/// </summary>
	[DataContract]
	public class MyobSale : INotifyPropertyChanged
	{
		#region SaleLines
		/// <summary>
		/// Holds the lines of this sale; the constructor fills it with an empty collection, so it
		/// is not null on objects built in code.
		/// </summary>
		private ObservableCollection<MyobSaleLine> _SaleLines;
		[DataMember]
		public ObservableCollection<MyobSaleLine> SaleLines
		{
			get 
			{
				return _SaleLines; 
			}
			set
			{
				// Compares references, so assigning the same collection raises nothing, while
				// adding or removing lines raises the collection's own CollectionChanged event
				// rather than PropertyChanged for SaleLines.
				if (_SaleLines == value) return;
				_SaleLines = value;
				RaisePropertyChanged("SaleLines");
			}
		}
		#endregion
		#region SaleID
		private int _SaleID;
		[DataMember]
		public int SaleID
		{
			get { return _SaleID; }
			set
			{
				if (_SaleID == value) return;
				_SaleID = value;
				RaisePropertyChanged("SaleID");
			}
		}
		#endregion
		#region SaleType
		/// <summary>
		/// Stored enum behind SaleTypeCode, set to Miscellaneous by the constructor.
		/// </summary>
		private MyobSaleType _SaleType;
		[DataMember]
		public MyobSaleType SaleType
		{
			get { return _SaleType; }
			set
			{
				if (_SaleType == value) return;
				_SaleType = value;
				RaisePropertyChanged("SaleType");
			}
		}
		/// <summary>
		/// Letter-code view of SaleType with no field of its own. The getter maps Item to I,
		/// Professional to P, Service to S, TimeBilling to T and Miscellaneous to M, and the setter
		/// maps back the same way, so a code survives a round trip.
		/// </summary>
		public string SaleTypeCode
		{
			get
			{
				switch(SaleType)
				{
					case MyobSaleType.Item:{
						return "I";
					}
					case MyobSaleType.Professional:{
						return "P";
					}
					case MyobSaleType.Service:{
						return "S";
					}
					case MyobSaleType.TimeBilling:{
						return "T";
					}
					case MyobSaleType.Miscellaneous:{
						return "M";
					}
					default:{
						// Reached for any SaleType value not among the five cases above.
						throw new Exception("The Sale Type of the current MYOB sale is not supported");
					}
				}

			}
			set
			{
				// Matching is exact and case-sensitive: "s", " S" or null all fall to the default
				// and throw, leaving SaleType unchanged.
				switch (value)
				{
					case "S":
						{
							// Sets through the SaleType property, so listeners get a SaleType
							// notification; nothing is raised under the name SaleTypeCode.
							SaleType = MyobSaleType.Service;
							break;
						}
					case "I":
						{
							SaleType = MyobSaleType.Item;
							break;
						}
					case "P":
						{
							SaleType = MyobSaleType.Professional;
							break;
						}
					case "T":
						{
							SaleType = MyobSaleType.TimeBilling;
							break;
						}
					case "M":
						{
							SaleType = MyobSaleType.Miscellaneous;
							break;
						}
					default:
						{
							throw new Exception("The Sale Type provided is not supported:");
						}
				}
			}
		}
		#endregion
		#region CoLastName
		private string _CoLastName;
		[DataMember]
		public string CoLastName
		{
			get { return _CoLastName; }
			set
			{
				// Strings compare by value with ==, so assigning an equal but separate string
				// raises nothing, while null and empty count as different values.
				if (_CoLastName == value) return;
				_CoLastName = value;
				RaisePropertyChanged("CoLastName");
			}
		}
		#endregion
		#region FirstName
		private string _FirstName;
		[DataMember]
		public string FirstName
		{
			get { return _FirstName; }
			set
			{
				if (_FirstName == value) return;
				_FirstName = value;
				RaisePropertyChanged("FirstName");
			}
		}
		#endregion
		#region AddressLine1
		/// <summary>
		/// The four address lines are separate free strings, and none of them is required or
		/// checked here.
		/// </summary>
		private string _AddressLine1;
		[DataMember]
		public string AddressLine1
		{
			get { return _AddressLine1; }
			set
			{
				if (_AddressLine1 == value) return;
				_AddressLine1 = value;
				RaisePropertyChanged("AddressLine1");
			}
		}
		#endregion
		#region AddressLine2
		private string _AddressLine2;
		[DataMember]
		public string AddressLine2
		{
			get { return _AddressLine2; }
			set
			{
				if (_AddressLine2 == value) return;
				_AddressLine2 = value;
				RaisePropertyChanged("AddressLine2");
			}
		}
		#endregion
		#region AddressLine3
		private string _AddressLine3;
		[DataMember]
		public string AddressLine3
		{
			get { return _AddressLine3; }
			set
			{
				if (_AddressLine3 == value) return;
				_AddressLine3 = value;
				RaisePropertyChanged("AddressLine3");
			}
		}
		#endregion
		#region AddressLine4
		private string _AddressLine4;
		[DataMember]
		public string AddressLine4
		{
			get { return _AddressLine4; }
			set
			{
				if (_AddressLine4 == value) return;
				_AddressLine4 = value;
				RaisePropertyChanged("AddressLine4");
			}
		}
		#endregion
		#region Inclusive
		private bool _Inclusive;
		[DataMember]
		public bool Inclusive
		{
			get { return _Inclusive; }
			set
			{
				if (_Inclusive == value) return;
				_Inclusive = value;
				RaisePropertyChanged("Inclusive");
			}
		}
		#endregion
		#region InvoiceNumber
		private string _InvoiceNumber;
		[DataMember]
		public string InvoiceNumber
		{
			get { return _InvoiceNumber; }
			set
			{
				if (_InvoiceNumber == value) return;
				_InvoiceNumber = value;
				RaisePropertyChanged("InvoiceNumber");
			}
		}
		#endregion
		#region SaleDate
		/// <summary>
		/// DateTime is a value type, so an unset sale date holds DateTime.MinValue rather than
		/// null, and the same holds for ShippingDate.
		/// </summary>
		private DateTime _SaleDate;
		[DataMember]
		public DateTime SaleDate
		{
			get { return _SaleDate; }
			set
			{
				if (_SaleDate == value) return;
				_SaleDate = value;
				RaisePropertyChanged("SaleDate");
			}
		}
		#endregion
		#region CustomersNumber
		private string _CustomersNumber;
		[DataMember]
		public string CustomersNumber
		{
			get { return _CustomersNumber; }
			set
			{
				if (_CustomersNumber == value) return;
				_CustomersNumber = value;
				RaisePropertyChanged("CustomersNumber");
			}
		}
		#endregion
		#region ShipVia
		private string _ShipVia;
		[DataMember]
		public string ShipVia
		{
			get { return _ShipVia; }
			set
			{
				if (_ShipVia == value) return;
				_ShipVia = value;
				RaisePropertyChanged("ShipVia");
			}
		}
		#endregion
		#region DeliveryStatus
		private string _DeliveryStatus;
		[DataMember]
		public string DeliveryStatus
		{
			get { return _DeliveryStatus; }
			set
			{
				if (_DeliveryStatus == value) return;
				_DeliveryStatus = value;
				RaisePropertyChanged("DeliveryStatus");
			}
		}
		#endregion
		#region Comment
		private string _Comment;
		[DataMember]
		public string Comment
		{
			get { return _Comment; }
			set
			{
				if (_Comment == value) return;
				_Comment = value;
				RaisePropertyChanged("Comment");
			}
		}
		#endregion
		#region Memo
		private string _Memo;
		[DataMember]
		public string Memo
		{
			get { return _Memo; }
			set
			{
				if (_Memo == value) return;
				_Memo = value;
				RaisePropertyChanged("Memo");
			}
		}
		#endregion
		#region SalespersonLastName
		private string _SalespersonLastName;
		[DataMember]
		public string SalespersonLastName
		{
			get { return _SalespersonLastName; }
			set
			{
				if (_SalespersonLastName == value) return;
				_SalespersonLastName = value;
				RaisePropertyChanged("SalespersonLastName");
			}
		}
		#endregion
		#region SalespersonFirstName
		private string _SalespersonFirstName;
		[DataMember]
		public string SalespersonFirstName
		{
			get { return _SalespersonFirstName; }
			set
			{
				if (_SalespersonFirstName == value) return;
				_SalespersonFirstName = value;
				RaisePropertyChanged("SalespersonFirstName");
			}
		}
		#endregion
		#region ShippingDate
		private DateTime _ShippingDate;
		[DataMember]
		public DateTime ShippingDate
		{
			get { return _ShippingDate; }
			set
			{
				if (_ShippingDate == value) return;
				_ShippingDate = value;
				RaisePropertyChanged("ShippingDate");
			}
		}
		#endregion
		#region FreightExTaxAmount
		/// <summary>
		/// The ex-tax and inc-tax freight amounts, the freight tax code and the GST, LCT and
		/// non-GST/LCT parts are stored independently, and setting one leaves the others as they
		/// were.
		/// </summary>
		private double _FreightExTaxAmount;
		[DataMember]
		public double FreightExTaxAmount
		{
			get { return _FreightExTaxAmount; }
			set
			{
				// Doubles are compared exactly, so a value that differs only by rounding still
				// counts as a change, and because NaN never equals itself, assigning NaN always
				// raises PropertyChanged.
				if (_FreightExTaxAmount == value) return;
				_FreightExTaxAmount = value;
				RaisePropertyChanged("FreightExTaxAmount");
			}
		}
		#endregion
		#region FreightIncTaxAmount
		private double _FreightIncTaxAmount;
		[DataMember]
		public double FreightIncTaxAmount
		{
			get { return _FreightIncTaxAmount; }
			set
			{
				if (_FreightIncTaxAmount == value) return;
				_FreightIncTaxAmount = value;
				RaisePropertyChanged("FreightIncTaxAmount");
			}
		}
		#endregion
		#region FreightTaxCode
		private string _FreightTaxCode;
		[DataMember]
		public string FreightTaxCode
		{
			get { return _FreightTaxCode; }
			set
			{
				if (_FreightTaxCode == value) return;
				_FreightTaxCode = value;
				RaisePropertyChanged("FreightTaxCode");
			}
		}
		#endregion
		#region FreightNonGSTLCTAmount
		private double _FreightNonGSTLCTAmount;
		[DataMember]
		public double FreightNonGSTLCTAmount
		{
			get { return _FreightNonGSTLCTAmount; }
			set
			{
				if (_FreightNonGSTLCTAmount == value) return;
				_FreightNonGSTLCTAmount = value;
				RaisePropertyChanged("FreightNonGSTLCTAmount");
			}
		}
		#endregion
		#region FreightGSTAmount
		private double _FreightGSTAmount;
		[DataMember]
		public double FreightGSTAmount
		{
			get { return _FreightGSTAmount; }
			set
			{
				if (_FreightGSTAmount == value) return;
				_FreightGSTAmount = value;
				RaisePropertyChanged("FreightGSTAmount");
			}
		}
		#endregion
		#region FreightLCTAmount
		private double _FreightLCTAmount;
		[DataMember]
		public double FreightLCTAmount
		{
			get { return _FreightLCTAmount; }
			set
			{
				if (_FreightLCTAmount == value) return;
				_FreightLCTAmount = value;
				RaisePropertyChanged("FreightLCTAmount");
			}
		}
		#endregion
		#region SaleStatus
		/// <summary>
		/// Stored status behind both of the code properties below.
		/// </summary>
		private MyobSaleStatus _SaleStatus;
		[DataMember]
		public MyobSaleStatus SaleStatus
		{
			get { return _SaleStatus; }
			set
			{
				if (_SaleStatus == value) return;
				_SaleStatus = value;
				RaisePropertyChanged("SaleStatus");
			}
		}
		/// <summary>
		/// Read-only mapping with its own code set: Quote gives Q, Order gives O, and both Invoice
		/// and Closed give I, so this code cannot tell those two apart.
		/// </summary>
		public string WriteSaleStatusCode
		{
			get
			{
				switch(SaleStatus)
				{
					case MyobSaleStatus.Quote:{
						return "Q";
					}
					case MyobSaleStatus.Order:{
						return "O";
					}
					case MyobSaleStatus.Invoice:
					case MyobSaleStatus.Closed:
					{
						return "I";
					}
					default:{
						// Thrown for any SaleStatus outside the four cases above, with the enum
						// value included in the message.
						throw new Exception(String.Format("The current sale status is not supported for writing: {0}", SaleStatus));
					}
				}
			}
		}
		/// <summary>
		/// Two-way mapping with a different code set from WriteSaleStatusCode: Quote is Q, Order is
		/// OR, Invoice is O and Closed is C. For example, an Order reads as OR here but as O from
		/// WriteSaleStatusCode, and feeding that O back into this setter yields Invoice, so the two
		/// code sets must not be mixed.
		/// </summary>
		public string SaleStatusCode
		{
			get
			{
				switch(SaleStatus)
				{
					case MyobSaleStatus.Quote:{
						return "Q";
					}
					case MyobSaleStatus.Order:{
						return "OR";
					}
					case MyobSaleStatus.Invoice:{
						return "O";
					}
					case MyobSaleStatus.Closed:{
						return "C";
					}
					default:{
						throw new Exception(String.Format("The current sale status is not supported: {0}", SaleStatus));
					}
				}
			}
			set
			{
				// Unknown, lower-case or null codes throw without touching the stored status.
				switch(value)
				{
					case "OR":{
						_SaleStatus = MyobSaleStatus.Order;
						break;
					}
					case "Q":{
						_SaleStatus = MyobSaleStatus.Quote;
						break;
					}
					case "O":{
						_SaleStatus = MyobSaleStatus.Invoice;
						break;
					}
					case "C":{
						_SaleStatus = MyobSaleStatus.Closed;
						break;
					}
					default:{
						throw new Exception(String.Format("The sale status provided is not supported: {0}", value));
					}
				}
			}
		}
		#endregion
		#region CurrencyCode
		private string _CurrencyCode;
		[DataMember]
		public string CurrencyCode
		{
			get { return _CurrencyCode; }
			set
			{
				if (_CurrencyCode == value) return;
				_CurrencyCode = value;
				RaisePropertyChanged("CurrencyCode");
			}
		}
		#endregion
		#region ExchangeRate
		/// <summary>
		/// Stored as given next to CurrencyCode; nothing in this class converts any amount by it.
		/// </summary>
		private double _ExchangeRate;
		[DataMember]
		public double ExchangeRate
		{
			get { return _ExchangeRate; }
			set
			{
				if (_ExchangeRate == value) return;
				_ExchangeRate = value;
				RaisePropertyChanged("ExchangeRate");
			}
		}
		#endregion
		#region PaymentIsDue
		private int _PaymentIsDue;
		[DataMember]
		public int PaymentIsDue
		{
			get { return _PaymentIsDue; }
			set
			{
				if (_PaymentIsDue == value) return;
				_PaymentIsDue = value;
				RaisePropertyChanged("PaymentIsDue");
			}
		}
		#endregion
		#region DiscountDays
		/// <summary>
		/// DiscountDays, BalanceDueDays, PercentDiscount and PercentMonthlyCharge are stored as
		/// given, and no due date or discount is computed from them here.
		/// </summary>
		private int _DiscountDays;
		[DataMember]
		public int DiscountDays
		{
			get { return _DiscountDays; }
			set
			{
				if (_DiscountDays == value) return;
				_DiscountDays = value;
				RaisePropertyChanged("DiscountDays");
			}
		}
		#endregion
        #region BalanceDueDays
        private int _BalanceDueDays;
		[DataMember]
		public int BalanceDueDays
		{
			get { return _BalanceDueDays; }
			set
			{
				if (_BalanceDueDays == value) return;
				_BalanceDueDays = value;
				RaisePropertyChanged("BalanceDueDays");
			}
		}
		#endregion
        #region PercentDiscount
        private double _PercentDiscount;
		[DataMember]
		public double PercentDiscount
		{
			get { return _PercentDiscount; }
			set
			{
				if (_PercentDiscount == value) return;
				_PercentDiscount = value;
				RaisePropertyChanged("PercentDiscount");
			}
		}
		#endregion
        #region PercentMonthlyCharge
        private double _PercentMonthlyCharge;
		[DataMember]
		public double PercentMonthlyCharge
		{
			get { return _PercentMonthlyCharge; }
			set
			{
				if (_PercentMonthlyCharge == value) return;
				_PercentMonthlyCharge = value;
				RaisePropertyChanged("PercentMonthlyCharge");
			}
		}
		#endregion
        #region ReferralSource
        private string _ReferralSource;
		[DataMember]
		public string ReferralSource
		{
			get { return _ReferralSource; }
			set
			{
				if (_ReferralSource == value) return;
				_ReferralSource = value;
				RaisePropertyChanged("ReferralSource");
			}
		}
		#endregion
		#region AmountPaid
		/// <summary>
		/// AmountPaid is independent of the freight and line totals, and nothing here checks it
		/// against them.
		/// </summary>
		private double _AmountPaid;
		[DataMember]
		public double AmountPaid
		{
			get { return _AmountPaid; }
			set
			{
				if (_AmountPaid == value) return;
				_AmountPaid = value;
				RaisePropertyChanged("AmountPaid");
			}
		}
		#endregion
		#region PaymentMethod
		private string _PaymentMethod;
		[DataMember]
		public string PaymentMethod
		{
			get { return _PaymentMethod; }
			set
			{
				if (_PaymentMethod == value) return;
				_PaymentMethod = value;
				RaisePropertyChanged("PaymentMethod");
			}
		}
		#endregion
		#region PaymentNotes
		private string _PaymentNotes;
		[DataMember]
		public string PaymentNotes
		{
			get { return _PaymentNotes; }
			set
			{
				if (_PaymentNotes == value) return;
				_PaymentNotes = value;
				RaisePropertyChanged("PaymentNotes");
			}
		}
		#endregion
		#region NameOnCard
		private string _NameOnCard;
		[DataMember]
		public string NameOnCard
		{
			get { return _NameOnCard; }
			set
			{
				if (_NameOnCard == value) return;
				_NameOnCard = value;
				RaisePropertyChanged("NameOnCard");
			}
		}
		#endregion
		#region CardNumber
		private string _CardNumber;
		[DataMember]
		public string CardNumber
		{
			get { return _CardNumber; }
			set
			{
				if (_CardNumber == value) return;
				_CardNumber = value;
				RaisePropertyChanged("CardNumber");
			}
		}
		#endregion
		#region ExpiryDate
		/// <summary>
		/// Kept as a string, so no date parsing or validation happens here.
		/// </summary>
		private string _ExpiryDate;
		[DataMember]
		public string ExpiryDate
		{
			get { return _ExpiryDate; }
			set
			{
				if (_ExpiryDate == value) return;
				_ExpiryDate = value;
				RaisePropertyChanged("ExpiryDate");
			}
		}
		#endregion
		#region AuthorisationCode
		private string _AuthorisationCode;
		[DataMember]
		public string AuthorisationCode
		{
			get { return _AuthorisationCode; }
			set
			{
				if (_AuthorisationCode == value) return;
				_AuthorisationCode = value;
				RaisePropertyChanged("AuthorisationCode");
			}
		}
		#endregion
		#region DrawerBSB
		private string _DrawerBSB;
		[DataMember]
		public string DrawerBSB
		{
			get { return _DrawerBSB; }
			set
			{
				if (_DrawerBSB == value) return;
				_DrawerBSB = value;
				RaisePropertyChanged("DrawerBSB");
			}
		}
		#endregion
		#region DrawerAccountNumber
		/// <summary>
		/// Unlike DrawerBSB and DrawerChequeNumber this is an int, so the value must already be a
		/// whole number within Int32 range before it can be stored.
		/// </summary>
		private int _DrawerAccountNumber;

		[DataMember]
		public int DrawerAccountNumber
		{
			get { return _DrawerAccountNumber; }
			set
			{
				if (_DrawerAccountNumber == value) return;
				_DrawerAccountNumber = value;
				RaisePropertyChanged("DrawerAccountNumber");
			}
		}
		#endregion
		#region DrawerAccountName
		private string _DrawerAccountName;
		[DataMember]
		public string DrawerAccountName
		{
			get { return _DrawerAccountName; }
			set
			{
				if (_DrawerAccountName == value) return;
				_DrawerAccountName = value;
				RaisePropertyChanged("DrawerAccountName");
			}
		}
		#endregion
		#region DrawerChequeNumber
		private string _DrawerChequeNumber;
		[DataMember]
		public string DrawerChequeNumber
		{
			get { return _DrawerChequeNumber; }
			set
			{
				if (_DrawerChequeNumber == value) return;
				_DrawerChequeNumber = value;
				RaisePropertyChanged("DrawerChequeNumber");
			}
		}
		#endregion
		#region CategoryID
		private string _CategoryID;
		[DataMember]
		public string CategoryID
		{
			get { return _CategoryID; }
			set
			{
				if (_CategoryID == value) return;
				_CategoryID = value;
				RaisePropertyChanged("CategoryID");
			}
		}
		#endregion
        #region Location
        private string _Location;
		[DataMember]
		public string Location
		{
			get { return _Location; }
			set
			{
				if (_Location == value) return;
				_Location = value;
				RaisePropertyChanged("Location");
			}
		}
		#endregion
        #region CardRecordID
        private int _CardRecordID;
		[DataMember]
		public int CardRecordID
		{
			get { return _CardRecordID; }
			set
			{
				if (_CardRecordID == value) return;
				_CardRecordID = value;
				RaisePropertyChanged("CardRecordID");
			}
		}
		#endregion

		/// <summary>
		/// These defaults apply only when code builds the object. DataContractSerializer creates
		/// instances without running constructors, so a deserialized sale takes SaleLines and
		/// SaleType from the payload alone.
		/// </summary>
		public MyobSale()
		{
			SaleLines = new ObservableCollection<MyobSaleLine>();
			// Assigning through the property calls RaisePropertyChanged, but no handler can be
			// attached yet, so nothing is heard.
			SaleType = MyobSaleType.Miscellaneous;
		}

		#region Property Changed
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Every setter calls this with the property name as a plain string, so renaming a property
		/// means updating its string too, or listeners will hear the old name.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			// Does nothing when no handler is attached, which is the case during construction.
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
