namespace fennevia.AFM.Client
{
	/// <summary>
	/// The choice made in the ExistingCardDialog when a MYOB card with the same name already exists.
	/// </summary>
	public enum ExistingCardResult
	{
		Cancel,
		Update,
		Link
	}
}
