/*
 * Adds an opportunity interaction for one sim, with a name and wait, start and end times, and
 * removes it by sim alone.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Opportunities;

public interface IOpportunityObject
{
	void AddOpportunityInteractionForSim(Sim actor, Opportunity o, string interactionName, float timeToWaitInside, float startTime, float endTime);

	void RemoveOpportunityInteractionForSim(Sim actor);
}
