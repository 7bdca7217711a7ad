/*
 * Two constants; the default value 0 is Company, and Individual is 1.
 */
namespace fennevia.AFM.Shared
{
	public enum MyobDesignationType
	{
		Company,
		Individual
	}
}
