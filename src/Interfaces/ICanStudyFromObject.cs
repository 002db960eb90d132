/*
 * A factory for a study interaction, built from the actor, the priority, the autonomy flag and
 * whether the player can cancel it.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICanStudyFromObject
	{
		InteractionInstance CreateStudyInteractionInstance(Sim actor, InteractionPriority priority, bool isAutonomus, bool cancellableByPlayer);
	}
}
