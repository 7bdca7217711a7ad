/*
 * Holds one cached referral source for serialization: a numeric ID paired with its description
 * text.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheReferralSource
	{
		[DataMemberAttribute]
		public int ReferralSourceID { get; set; }

		[DataMemberAttribute]
		public string Description { get; set; }
	}
}
