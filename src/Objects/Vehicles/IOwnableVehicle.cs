/*
 * A persistable vehicle object implements this to check whether a sim may use it, park it on a
 * lot, and gather the sims that follow or go home with the driver.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Vehicles;

[Persistable]
public interface IOwnableVehicle : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, GameObject.IDoNotDuplicateOnClone
{
	bool PendingUse { get; set; }

	/// <summary>
	/// Callers that omit bIgnoreCanDrive pass false.
	/// </summary>
	bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive = false);

	void Park(Lot targetlot, Sim driver);

	Lot PreviousLot();

	bool IsPermittedForNPCUseInCurrentWorld();

	bool IsOwnershipMeaningful(Sim a);

	/// <summary>
	/// The implementer must set numSelectableSims on every return path.
	/// </summary>
	List<Sim> GetValidFollowers(IActor actor, out int numSelectableSims);

	List<Sim> GetSimsThatGoHomeWithActor(Sim sim);
}
