namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Reasons stored in a byte, numbered 0 through 6 in the listed order.
	/// </summary>
	public enum ComeAndSeeType : byte
	{
		AddedFromCatalog,
		Charred,
		Burglar,
		RepoMan,
		Upgraded,
		Meteorite,
		NewMinorPet
	}
}
