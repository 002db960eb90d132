/*
 * Callback run when an opportunity completes, given the sim, the target object and the
 * opportunity.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Opportunities;

public delegate void OpportunityCompletionDelegate(Sim s, GameObject target, Opportunity oppor);
