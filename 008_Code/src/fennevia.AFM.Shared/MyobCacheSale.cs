/*
 * Holds one serializable cached sale header for a card: its invoice and purchase-order numbers,
 * paid and outstanding totals, status, salesperson, currency and linked jobs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheSale
	{
		/// <summary>
		/// Jobs starts empty for new instances. DataContractSerializer skips constructors, so
		/// deserialized instances get Jobs only from the data.
		/// </summary>
		public MyobCacheSale()
		{
			Jobs = new List<MyobCacheJob>();
		}

		[DataMemberAttribute]
		public int CardRecordID { get; set; }

		[DataMemberAttribute]
		public int SaleID { get; set; }

		[DataMemberAttribute]
		public DateTime SaleDate { get; set; }

		[DataMemberAttribute]
		public string InvoiceNumber { get; set; }

		[DataMemberAttribute]
		public string CustomerPONumber { get; set; }

		[DataMemberAttribute]
		public double TotalPaid { get; set; }

		[DataMemberAttribute]
		public double OutstandingBalance { get; set; }

		/// <summary>
		/// A string, unlike the int ID members beside it.
		/// </summary>
		[DataMemberAttribute]
		public string InvoiceStatusID { get; set; }

		[DataMemberAttribute]
		public int SalesPersonID { get; set; }

		[DataMemberAttribute]
		public int CurrencyID { get; set; }

		[DataMemberAttribute]
		public List<MyobCacheJob> Jobs { get; set; }


	}
}
