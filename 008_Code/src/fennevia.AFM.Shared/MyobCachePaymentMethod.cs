/*
 * Holds one cached payment method for serialization: a numeric ID, the method text and a type
 * string.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCachePaymentMethod
	{
		[DataMemberAttribute]
		public int PaymentMethodID { get; set; }

		[DataMemberAttribute]
		public string PaymentMethod { get; set; }

		[DataMemberAttribute]
		public string MethodType { get; set; }
	}
}
