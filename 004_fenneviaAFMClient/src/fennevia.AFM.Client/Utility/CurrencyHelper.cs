/*
 * Formats a value as currency text under the current culture.
 */
namespace fennevia.AFM.Client
{
	public class CurrencyHelper
	{
		public static string ToCurrency(object value)
		{
			return string.Format("{0:c}", value);
		}
	}
}
