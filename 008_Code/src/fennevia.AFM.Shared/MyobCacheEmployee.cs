/*
 * Holds one cached employee card for serialization. Name is stored separately from LastName and
 * FirstName, and nothing here combines them.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheEmployee
	{
		[DataMemberAttribute]
		public int CardRecordID { get; set; }


		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public string LastName { get; set; }

		[DataMemberAttribute]
		public string FirstName { get; set; }

		[DataMemberAttribute]
		public bool IsInactive { get; set; }
	}
}
