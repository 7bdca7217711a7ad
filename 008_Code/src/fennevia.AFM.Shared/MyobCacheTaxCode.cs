/*
 * Holds one cached tax code for serialization, with its code, description, percentage rate and
 * threshold.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheTaxCode
	{
		[DataMemberAttribute]
		public int TaxCodeID { get; set; }

		[DataMemberAttribute]
		public string TaxCode { get; set; }

		[DataMemberAttribute]
		public string TaxCodeDescription { get; set; }

		[DataMemberAttribute]
		public double TaxPercentageRate { get; set; }

		/// <summary>
		/// A string, unlike the int TaxCodeID.
		/// </summary>
		[DataMemberAttribute]
		public string TaxCodeTypeID { get; set; }

		[DataMemberAttribute]
		public double TaxThreshold { get; set; }
	}
}
