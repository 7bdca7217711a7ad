/*
 * Thirteen constants valued 0 to 12 by position; inserting a member shifts every later value.
 */
namespace fennevia.AFM.Shared
{
	public enum AggregateDateRangeType
	{
		All,
		Month,
		Quarter,
		Year,
		FinancialYear,
		Days0To30,
		Days31To60,
		Days61To90,
		DaysOver90,
		Days0To30UsingTerms,
		Days31To60UsingTerms,
		Days61To90UsingTerms,
		DaysOver90UsingTerms
	}
}
