/*
 * Five constants valued 0 to 4; the default value 0 is Item.
 */
namespace fennevia.AFM.Shared
{
	public enum MyobSaleType
	{
		Item,
		Professional,
		Service,
		TimeBilling,
		Miscellaneous
	}
}
