/*
 * Four constants valued 0 to 3; the default value 0 is Quote.
 */
namespace fennevia.AFM.Shared
{
	public enum MyobSaleStatus
	{
		Quote,
		Order,
		Invoice,
		Closed
	}
}
