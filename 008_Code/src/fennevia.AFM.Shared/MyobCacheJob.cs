/*
 * Holds one cached job for serialization. JobNumberName is its own stored value and is not
 * computed from JobNumber and JobName.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheJob
	{
		[DataMemberAttribute]
		public int JobID { get; set; }

		[DataMemberAttribute]
		public string JobName { get; set; }

		[DataMemberAttribute]
		public string JobNumber { get; set; }

		[DataMemberAttribute]
		public string JobNumberName { get; set; }
	}
}
