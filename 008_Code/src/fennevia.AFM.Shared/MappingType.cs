/*
 * Four constants valued 0 to 3; the default value 0 is CompanyFromMyob.
 */
namespace fennevia.AFM.Shared
{
	public enum MappingType
	{
		CompanyFromMyob,
		CompanyToMyob,
		IndividualFromMyob,
		IndividualToMyob
	}
}
