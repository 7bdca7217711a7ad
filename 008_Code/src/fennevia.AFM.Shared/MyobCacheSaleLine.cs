/*
 * Holds one serializable cached sale line. It repeats SaleID, SaleDate and CardRecordID from its
 * sale, plus the job number and name, so a line carries these values itself.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheSaleLine
	{

		[DataMemberAttribute]
		public int SaleID { get; set; }

		[DataMemberAttribute]
		public int SaleLineID { get; set; }

		[DataMemberAttribute]
		public string Description { get; set; }

		[DataMemberAttribute]
		public double TaxInclusiveAmount { get; set; }

		[DataMemberAttribute]
		public int JobID { get; set; }

		[DataMemberAttribute]
		public string JobNumber { get; set; }

		[DataMemberAttribute]
		public string JobName { get; set; }

		[DataMemberAttribute]
		public DateTime SaleDate { get; set; }

		[DataMemberAttribute]
		public int CardRecordID { get; set; }

		/// <summary>
		/// Nullable, so a line can have no quantity at all, which is distinct from zero.
		/// </summary>
		[DataMemberAttribute]
		public double? ItemQuantity { get; set; }
	}
}
