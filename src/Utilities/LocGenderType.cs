/*
 * Gender combinations 0–7 for up to three people.
 */
namespace Sims3.Gameplay.Utilities
{
	public enum LocGenderType
	{
		Male,
		Female,
		MaleFemale,
		FemaleFemale,
		MaleMaleFemale,
		FemaleMaleFemale,
		MaleFemaleFemale,
		FemaleFemaleFemale,
		/// <summary>
		/// Each person has a bit: actor 1, target 2, source 4. The combination names above are
		/// these bit sums; for example, FemaleFemale is 3, which is ActorIsFemale | TargetIsFemale.
		/// </summary>
		ActorIsFemale = 1,
		TargetIsFemale = 2,
		SourceIsFemale = 4,
		None = 0
	}
}
