/*
 * Seven constants valued 0 to 6; None is first, so it is the default value.
 */
namespace fennevia.AFM.Shared
{
	public enum AggregateType
	{
		None,
		Last,
		First,
		Sum,
		Average,
		Min,
		Max
	}
}
