/*
 * Real categories run from Career (0) to Dare (8); None is -1, and NumCategories (9) gives their
 * count.
 */
namespace Sims3.Gameplay.Opportunities;

public enum OpportunityCategory
{
	None = -1,
	Career,
	Skill,
	Special,
	AdventureChina,
	AdventureEgypt,
	AdventureFrance,
	SocialGroup,
	DayJob,
	Dare,
	NumCategories
}
