using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Interactions
{
	/// <summary>
	/// The base class for all interaction definitions whose interactions execute immediately.
	/// </summary>
	public abstract class ImmediateInteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition<TActor, TTarget, TInteraction>, IImmediateInteractionDefinition
		where TActor : class, IActor
		where TTarget : class, IGameObject
		where TInteraction : InteractionInstance, IImmediateInteraction, new()
	{
	}
}
