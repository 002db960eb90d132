/*
 * A route-radius object that names a custom carry graph and graph object, and builds its own
 * put-down interaction.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.ActorSystems
{
	public interface ICustomCarryable : IHasRouteRadius
	{
		string CustomCarryGraphName
		{
			get;
		}

		string CustomCarryGraphObjectName
		{
			get;
		}

		/// <summary>
		/// Returns the interaction for putting the held object down, and receives the callback for
		/// the failure case.
		/// </summary>
		InteractionInstance PutDownHeldObject(Sim actor, Callback onFailureCallback);
	}
}
