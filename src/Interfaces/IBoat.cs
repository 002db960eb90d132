/*
 * A Persistable boat contract used while routing. It reports its driver, its occupants and its
 * passenger capacity. It receives callbacks when a route starts, after the script adaptor route
 * and when the route finishes. It supplies walk styles for the boat and its riders, and it keeps
 * seasickness alarms keyed by a ulong id.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.Enums;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBoat : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		Dictionary<ulong, AlarmHandle> SeasicknessAlarms
		{
			get;
		}

		Sim GetDriver();

		Sim[] GetOccupants();

		int GetMaxNumPassengers();

		void OnRouteStarted();

		void PostScriptAdaptorRoute();

		void OnRouteFinished(Route r, bool routeSuccess, bool atDestination);

		void OnRouteFinishedAsBoat();

		Sim.WalkStyle GetBoatWalkStyle(bool isSlow);

		Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow);

		CASAgeGenderFlags GetBoatSpecies();

		BoatType GetBoatType();

		bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath);

		bool UsesTurnHelperFootprint();
	}
}
