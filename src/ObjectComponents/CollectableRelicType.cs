namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Relic collection kinds stored as uint, numbered from 0 for ConopicJars to 8.
	/// </summary>
	public enum CollectableRelicType : uint
	{
		ConopicJars,
		GoldFigurines,
		ZodiacAnimals,
		ChineseVases,
		DangerousCreatures,
		DropaStones,
		EgyptianTomb,
		ChineseTomb,
		FrenchTomb
	}
}
