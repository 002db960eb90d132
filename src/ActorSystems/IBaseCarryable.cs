/*
 * Persistable carryable contract that adds the name of its carry model to the route radius.
 */
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface IBaseCarryable : IHasRouteRadius
	{
		string CarryModelName
		{
			get;
		}
	}
}
