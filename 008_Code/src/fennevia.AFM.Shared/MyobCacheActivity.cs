/*
 * Holds one cached activity record for data-contract serialization. ActivityNumberName is stored
 * as given and is not built from ActivityNumber and ActivityName.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheActivity
	{
		[DataMemberAttribute]
		public int ActivityID { get; set; }

		[DataMemberAttribute]
		public string ActivityNumber { get; set; }

		[DataMemberAttribute]
		public string ActivityName { get; set; }

		[DataMemberAttribute]
		public int TaxCodeID { get; set; }

		[DataMemberAttribute]
		public string ActivityNumberName { get; set; }
	}
}
