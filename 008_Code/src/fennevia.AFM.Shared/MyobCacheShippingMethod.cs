/*
 * Holds one cached shipping method for serialization: a numeric ID paired with its method name.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheShippingMethod
	{
		[DataMemberAttribute]
		public int ShippingMethodID { get; set; }

		[DataMemberAttribute]
		public string ShippingMethod { get; set; }
	}
}
