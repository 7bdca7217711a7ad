/*
 * Holds one serializable snapshot of a customer card, keyed by CardRecordID, with its credit,
 * balance and payment-term values. Every member is a plain auto-property with no checks.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheCustomerCard
	{
		[DataMemberAttribute]
		public int CardRecordID { get; set; }

		[DataMemberAttribute]
		public string CardIdentification { get; set; }

		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public int CurrencyID { get; set; }

		[DataMemberAttribute]
		public double CreditLimitAmount { get; set; }

		[DataMemberAttribute]
		public double AccountBalanceAmount { get; set; }

		[DataMemberAttribute]
		public bool CreditHold { get; set; }

		[DataMemberAttribute]
		public bool IsIndividual { get; set; }

		[DataMemberAttribute]
		public string TermsOfPayment { get; set; }

		[DataMemberAttribute]
		public int BalanceDueDays { get; set; }

		/// <summary>
		/// This is an int, not a DateTime, and nothing here converts it.
		/// </summary>
		[DataMemberAttribute]
		public int BalanceDueDate { get; set; }

		[DataMemberAttribute]
		public string TermsDescription { get; set; }
	}
}
