/*
 * A Persistable bed contract that combines environment-event handling with read-to-sleep support.
 * It reports its number of spots, whether it is made, its owners, whether it is in use and whether
 * it is a tent. It also pushes WooHoo, WooHooty and try-for-baby actions between two Sims onto
 * itself and gives up ownership.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBed : IHandleObjectEnviorenmentEvents, IReadToSleepObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		int NumberOfSpots();

		bool IsMade();

		List<Sim> BedOwners();

		void MakeSimsWooHooOnMe(Sim actor, Sim recipient);

		void MakeSimsWooHootyOnMe(Sim actor, Sim recipient);

		void MakeSimsTryForBabyOnMe(Sim actor, Sim recipient);

		InteractionDefinition GetSleepSingleton();

		void RelinquishOwnership(Sim oldOwner, Household oldHousehold);

		bool IsTentOwnedByHousehold(Household household);

		bool IsBeingUsed
		{
			get;
		}

		bool IsTent
		{
			get;
		}
		void UpdateWellRestedBuffBase(Sim Actor, BuffInstance wellRestedBuff);
	}
}
