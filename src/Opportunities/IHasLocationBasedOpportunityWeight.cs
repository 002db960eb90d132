/*
 * An object reports a float weight for opportunities that are tied to its location.
 */
namespace Sims3.Gameplay.Opportunities;

public interface IHasLocationBasedOpportunityWeight
{
	float GetLocationBasedOpportunityWeight();
}
