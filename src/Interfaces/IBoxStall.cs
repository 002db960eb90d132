/*
 * A box stall contract for horses. It decides which Sims may pass through, lists horse occupants
 * and tests for a sole occupant, and pushes horses to WooHoo inside. It also hands out definitions
 * for putting a horse in, letting one out, entering and exiting.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBoxStall : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsAllowedThrough(Sim actor);

		void PushHorsesToWooHooInside(Sim actor, Sim target, InteractionPriority priority, bool isAutonomous, bool isCancellableByPlayer);

		List<Sim> GetHorseOccupants();

		InteractionDefinition GetPutLedOrRiddenHorseInDefinition();

		InteractionDefinition GetLetHorseOutSingleDefinition(Sim horse);

		InteractionDefinition GetEnterDefinition();

		InteractionDefinition GetExitDefinition();

		bool HorseIsSoleOccupant(Sim horse);
	}
}
