/*
 * Four constants valued 0 to 3; reordering members changes their integer values.
 */
namespace fennevia.AFM.Shared
{
	public enum AggregateDateRangeOffset
	{
		None,
		This,
		Last,
		Previous
	}
}
