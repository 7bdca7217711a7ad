/*
 * Holds one cached account row for data-contract serialization. AccountNumberInt and
 * AccountNumberName are stored as given; nothing here derives them from AccountNumber or
 * AccountName.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheAccount
	{
		[DataMemberAttribute]
		public int AccountID { get; set; }

		[DataMemberAttribute]
		public string AccountNumber { get; set; }

		[DataMemberAttribute]
		public int AccountNumberInt { get; set; }

		[DataMemberAttribute]
		public string AccountName { get; set; }

		[DataMemberAttribute]
		public int TaxCodeID { get; set; }

		[DataMemberAttribute]
		public string AccountNumberName { get; set; }
	}
}
