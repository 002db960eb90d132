/*
 * Reports whether the implementer satisfies the opportunity identified by the given
 * OpportunityNames value.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Opportunities;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICanSatisfyAfterschoolRecitalOrAuditionOpportunity
	{
		bool SatisfiesOpportunity(OpportunityNames guid);
	}
}
