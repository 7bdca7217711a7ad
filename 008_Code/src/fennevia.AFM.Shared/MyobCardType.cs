/*
 * Two constants; an uninitialised value defaults to CustomerCard, which is 0.
 */
namespace fennevia.AFM.Shared
{
	public enum MyobCardType
	{
		CustomerCard,
		SupplierCard
	}
}
