/*
 * Clears the actor on an immediate interaction whose definition is actorless.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Interactions
{
	/// <summary>
	/// The base interaction class for immediate interactions.
	/// </summary>
	public abstract class ImmediateInteraction<TActor, TTarget> : Interaction<TActor, TTarget>, IImmediateInteraction
		where TActor : class, IActor
		where TTarget : class, IGameObject
	{
		/// <summary>
		/// This is sealed so subclasses cannot skip clearing Actor. InteractionDefinition's
		/// CreateInstance paths call it right after Init, so actorless instances leave creation
		/// with no actor.
		/// </summary>
		public sealed override void ConfigureInteraction()
		{
			if (InteractionDefinition is IActorlessDefinition)
			{
				Actor = null;
			}
		}
	}
}
