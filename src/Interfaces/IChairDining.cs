/*
 * A scootable dining chair that toggles its scooted-out placement footprint, reports whether it is
 * parented or scooted in, and scoots a Sim in.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IChairDining : IChairScootable
	{
		void EnableScootedOutPlacementFootprint();

		void DisableScootedOutPlacementFootprint();

		bool IsParentedToSurface();

		bool IsScootedIn();

		bool ScootIn(Sim actor, InteractionInstance ii);
	}
}
