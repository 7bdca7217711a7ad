/*
 * Holds one cached item for data-contract serialization, with its per-location rows in Locations
 * and a ToString used as a compact label.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContractAttribute]
	public class MyobCacheItem
	{
		/// <summary>
		/// Starts Locations as an empty list, so new instances can be filled without a null check.
		/// DataContractSerializer does not run constructors, so after deserialization Locations
		/// holds only what the data carried.
		/// </summary>
		public MyobCacheItem()
		{
			Locations = new List<MyobCacheItemLocation>();
		}

		[DataMemberAttribute]
		public int ItemID { get; set; }

		[DataMemberAttribute]
		public string ItemName { get; set; }

		[DataMemberAttribute]
		public string ItemDescription { get; set; }

		[DataMemberAttribute]
		public bool UseDescription { get; set; }

		[DataMemberAttribute]
		public string ItemNumber { get; set; }

		[DataMemberAttribute]
		public double SellOnOrder { get; set; }

		[DataMemberAttribute]
		public double PurchaseOnOrder { get; set; }
		
		[DataMemberAttribute]
		public double QuantityOnHand { get; set; }

		[DataMemberAttribute]
		public double BaseSellingPrice { get; set;}

		[DataMemberAttribute]
		public bool PriceIsInclusive { get; set; }

		[DataMemberAttribute]
		public int SellTaxCodeID { get; set; }

		[DataMemberAttribute]
		public string ItemNumberName { get; set; }

		[DataMemberAttribute]
		public bool IsInactive { get; set; }

		[DataMemberAttribute]
		public bool IsInventoried { get; set; }

		[DataMemberAttribute]
		public bool IsItemSold { get; set; }

		[DataMemberAttribute]
		public List<MyobCacheItemLocation> Locations { get; set; }

		/// <summary>
		/// Produces "number|name", for example ItemNumber "A1" and ItemName "Widget" give
		/// "A1|Widget". A null member leaves its side empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}|{1}", ItemNumber, ItemName);
		}
	}
}
